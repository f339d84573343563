/*
 * Finds the open MainWindow among the application's windows and calls its CloseDubbingAnchor; if
 * no MainWindow is open, it does nothing.
 */
using System.Linq;
using System.Windows;

namespace soldavik.Utils
{
    public class DialogUtil
    {
        /// <summary>
        /// 关闭配音主播弹框
        /// </summary>
        public static void CloseAnchorDialog()
        {
            MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
            mainWindow?.CloseDubbingAnchor();
        }
    }
}
