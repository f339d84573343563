/*
 * Success panel shown after a synthesis. Each TransferData published on Delegate_TransferData
 * fills the labels and is kept for playing, downloading and navigating. If the page in the main
 * frame has a background music URL chosen, the voice is mixed with that music on the server, and
 * the returned path replaces intactUrl. Later Play and Download calls therefore use the mixed
 * file.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using soldavik.Api;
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
            Delegate_TransferData.Get += async data =>
            {
                transferData = data;
                anchorName.Text = data.anchorName;
                speed.Text = data.speed;
                synthText.Text = data.text;
                playButton.Content = "播放";
                //发送结果的页面所选的背景音乐
                object page = MainWindow.Instance.frame.Content;
                // Only WorkSpace and DialogueDubbing pages are checked. On any other page, with no
                // music, or with a url equal to the empty string, no mixing happens and intactUrl
                // stays as it was sent.
                BackgroundMusicModel music = page is Views.WorkSpace workSpace ? workSpace.backgroundMusicModel : (page as Views.DialogueDubbing)?.backgroundMusicModel;
                if (music != null && "" != music.url)
                {
                    await AddMusic(data, music.url);
                }
            };
            Delegate_PlayStopped.Get += current => playButton.Content = "播放";
        }

        //歌曲合成：人声与背景音乐混音
        private async Task AddMusic(TransferData data, string bgMusic)
        {
            await Task.Yield();//合成界面显示之后再显示保存中
            MainWindow.Instance.ShowLoadingSave();
            JObject advance = new JObject { { "afterTextTime", "" }, { "beforeTextTime", "" }, { "loopTime", "-1" }, { "musicEndTime", -1 },
                { "musicStartTime", 0 }, { "musicVolumeRatio", "1" }, { "textInterval", "1" }, { "textVolumeRatio", "1" } };
            JObject param = new JObject { { "advance", advance }, { "ossMp3Url", data.ossMp3Url }, { "bgMusic", bgMusic } };
            JObject result = await NewRequestApi.addMusic(param);
            MainWindow.Instance.CloseLoadingSave();
            // The overlay has already been closed by this point. On a null result the user is
            // told, and intactUrl keeps the voice-only file.
            if (result == null)
            {
                MessageBox.Show("添加背景音乐失败，当前为无背景音乐的配音！");
                return;
            }
            data.intactUrl = result["aigcMp3Path"].ToString();
        }

        private void Play(object sender, RoutedEventArgs e)
        {
            // A click while playing stops and disposes the player instead of restarting it. The
            // button text is reset by the Delegate_PlayStopped handler rather than here.
            if (NAudioPlayerUtil.Instance.IsPlaying)
            {
                NAudioPlayerUtil.Instance.Dispose();
                return;
            }
            NAudioPlayerUtil.Instance.Play(transferData.intactUrl);
            playButton.Content = "停止";
        }

        private void Download(object sender, RoutedEventArgs e)
        {
            // Saving requires the setting vipstatus to be "1"; otherwise the VIP popup opens and
            // nothing is downloaded.
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                MainWindow.Instance.ShowVipPopup(null, null);
                return;
            }
            // The file title is at most ten characters: a 25-character text gives its first 10,
            // and a 6-character text is used whole.
            string title = transferData.text.Length > 10 ? transferData.text.Substring(0, 10) : transferData.text;
            PyeTools.DownloadSave(transferData.intactUrl, "mp3", title);
        }

        private void GoWorks(object sender, RoutedEventArgs e)
        {
            Close(sender, e);
            MainWindow.Instance.checkedMenu_17();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            NAudioPlayerUtil.Instance.Dispose();
            MainWindow.Instance.CloseSynth();
        }
    }
}
