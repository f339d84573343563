/*
 * Supplies the pause lengths a user can insert into dialogue text, as display strings for a bound
 * list.
 */
using System.Collections.ObjectModel;

namespace soldavik.Common
{
    public class DialogueDubbingViewModel : ViewModelBase
    {
        /// <summary>
        /// 可插入的停顿时长
        /// </summary>
        public ObservableCollection<string> PauseTimes { get; set; } = new ObservableCollection<string> { "0.5秒", "1秒", "2秒" };
    }
}
