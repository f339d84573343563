using System.Windows;
using System.Windows.Controls;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.UserComponent
{
    /// <summary>
    /// Synth.xaml 的交互逻辑：合成成功界面
    /// </summary>
    public partial class Synth : UserControl
    {
        private TransferData transferData;

        public Synth()
        {
            InitializeComponent();
            Delegate_TransferData.Get += data =>
            {
                transferData = data;
                anchorName.Text = data.anchorName;
                speed.Text = data.speed;
                synthText.Text = data.text;
                playButton.Content = "播放";
            };
            Delegate_PlayStopped.Get += current => playButton.Content = "播放";
        }

        private void Play(object sender, RoutedEventArgs e)
        {
            if (NAudioPlayerUtil.Instance.IsPlaying)
            {
                NAudioPlayerUtil.Instance.DisPose();
                return;
            }
            NAudioPlayerUtil.Instance.Play(transferData.intactUrl);
            playButton.Content = "停止";
        }

        private void Download(object sender, RoutedEventArgs e)
        {
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                MainWindow.Instance.ShowVipPopup(null, null);
                return;
            }
            string title = transferData.text.Length > 10 ? transferData.text.Substring(0, 10) : transferData.text;
            PyeTools.DownloadSave(transferData.intactUrl, "mp3", title);
        }

        private void GoWorks(object sender, RoutedEventArgs e)
        {
            Close(sender, e);
            MainWindow.Instance.checkedMenu_4();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            NAudioPlayerUtil.Instance.DisPose();
            MainWindow.Instance.CloseSynth();
        }
    }
}
