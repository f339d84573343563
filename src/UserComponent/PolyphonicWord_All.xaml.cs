/*
 * Lists each character of the shared text with its possible pinyin readings. When a reading is
 * checked, it writes that reading as a tag onto every occurrence of the character and pushes the
 * result to the main window's text. The text lives in a static field, so SetText has to run before
 * the control loads for the list to reflect it. A tag is refused when the tagged text would pass a
 * length cap that depends on VIP status.
 */
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using MessageBox = System.Windows.MessageBox;

namespace soldavik.UserComponent
{
    /// <summary>
    /// PolyphonicWord_All.xaml 的交互逻辑
    /// </summary>
    public partial class PolyphonicWord_All : UserControl
    {
        private ObservableCollection<PolyphonicWord> PolyphonicWordList = new ObservableCollection<PolyphonicWord>();
        private MainWindow _mainWindow = Application.Current.Windows.Cast<System.Windows.Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Static, so all instances share one text; it holds the tagged text after each accepted
        /// check.
        /// </summary>
        public static string Text = "";

        public PolyphonicWord_All()
        {
            InitializeComponent();
            this.Loaded += PolyphonicWord_All_Loaded;

            //添加SizeChanged事件处理程序
            this.SizeChanged += PolyphonicWord_All_SizeChanged;
        }
        private void PolyphonicWord_All_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //获取当前窗口的高度
            double windowHeight = this.ActualHeight;

            // Keeps the root at 80% of the control's current height, e.g. an ActualHeight of 500
            // gives a root height of 400.
            polyphonicWord_AllRoot.Height = windowHeight * 0.8;
        }

        private void PolyphonicWord_All_Loaded(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt from Text on every Loaded event, and it is this local list that
            // gets bound to the view.
            ObservableCollection<PolyphonicWord> PolyphonicWordList = PinyinUtil.GetPinYinList(Text);
            polyphonicWordList.ItemsSource = PolyphonicWordList;
        }

        public void SetText(string text)
        {
            Text = text;
        }

        private void ClosePolyphonicCharacterPopup(object sender, RoutedEventArgs e)
        {
            _mainWindow.ClosePolyphonicCharacterView(null, null);
        }

        /// <summary>
        /// 获取标记的拼音字符
        /// </summary>
        private void Pinyin_Checked(object sender, RoutedEventArgs e)
        {
            Pinyin pinyin = (sender as FrameworkElement).DataContext as Pinyin;
            char word = pinyin.word;
            string pinyinWord = pinyin.title;

            // Matches an existing tag for this character in the form [X=letters followed by one
            // digit 1-9], so checking a new reading first strips any older tag back to the bare
            // character.
            Regex reg = new Regex(@"\[" + word.ToString() + @"=[a-z]+[1-9]]");
            string unmarkedText = reg.Replace(Text,word.ToString());

            // Tags every occurrence of the character, e.g. with reading hang2, "X[X=xing2]"
            // becomes "XX" and then "[X=hang2][X=hang2]".
            string markedText = unmarkedText.Replace(word.ToString(), @"[" + word.ToString() + @"=" + pinyinWord + @"]");

            string vipstatus = UserInfo.GetSettingString("vipstatus");
            // The cap counts the tagged text including its bracket markup: 10000 characters when
            // vipstatus is "1", otherwise 500. On rejection Text and the main window are left
            // unchanged.
            if (vipstatus == "1")
            {
                if (markedText.Length > 10000)
                {
                    MessageBox.Show("多音字音标添加失败，单次合成文字已超过最大值，请删减文字后重试！");
                    return;
                }
            }
            else
            {
                if (markedText.Length > 500)
                {
                    MessageBox.Show("多音字音标添加失败，单次合成文字已超过最大值，请删减文字后重试！");
                    return;
                }
            }

            Text = markedText;
            //调用多音字界面内标记全部
            _mainWindow.ReplaceAllPolyphonicWord(markedText);
        }
    }
}
