/*
 * Background-music picker. The list comes from BackgroundMusicViewModel, and previews play through
 * the shared NAudioBgmPlayerUtil. Choosing an online item publishes it on
 * Delegate_BackgroundMusic, and an uploaded local mp3 is published on Delegate_BackgroundMusic_,
 * each followed by closing the panel. playingModel remembers which row is flagged as playing, so
 * the flag can be cleared when another preview starts or the panel closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.Views
{
    /// <summary>
    /// BackgroundMusic.xaml 的交互逻辑：选择背景音乐
    /// </summary>
    public partial class BackgroundMusic : UserControl
    {
        private BackgroundMusicModel playingModel;

        public BackgroundMusic()
        {
            InitializeComponent();
            DataContext = new BackgroundMusicViewModel();
        }

        private void Audition(object sender, RoutedEventArgs e)
        {
            BackgroundMusicModel model = (sender as FrameworkElement).DataContext as BackgroundMusicModel;
            // The flag is read before StopPlay clears it. Clicking the row that is playing only
            // stops it; clicking any other row stops the old preview and starts this one.
            bool wasPlaying = model.isPlaying;
            StopPlay();
            if (!wasPlaying)
            {
                NAudioBgmPlayerUtil.Instance.Play(model.url);
                model.isPlaying = true;
                playingModel = model;
            }
        }

        private void UseMusic(object sender, RoutedEventArgs e)
        {
            Delegate_BackgroundMusic.Send = (sender as FrameworkElement).DataContext as BackgroundMusicModel;
            Close(sender, e);
        }

        //本地音乐：上传后作为背景音乐
        private void UseLocalMusic(object sender, RoutedEventArgs e)
        {
            Dictionary<string, string> file = UpdateFile.UpdateSingleType("mp3");
            // UpdateSingleType reports no file with this FileName value; in that case nothing is
            // sent and the panel stays open.
            if (file["FileName"] == "FileNameIsNo") return;
            Delegate_BackgroundMusic_.Send = new BackgroundMusicModel("0", file["FileName"], file["FileUrl"]);
            Close(sender, e);
        }

        private void StopPlay()
        {
            NAudioBgmPlayerUtil.Instance.Dispose();
            if (playingModel != null) playingModel.isPlaying = false;
            playingModel = null;
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            StopPlay();
            MainWindow.Instance.CloseBackgroundMusic();
        }
    }
}
