/*
 * Lets the user browse dubbing anchors, audition their sample audio and pick one, with an
 * AnchorViewModel as DataContext supplying the lists and handling favourites. Every audition goes
 * through the single shared NAudioPlayerAnchorUtil instance. Two fields remember the last
 * auditioned plain anchor and emotion sample so their isPlaying flags can be cleared when another
 * sample starts, when the player reports it has stopped, or when the dialog closes. Choosing an
 * item publishes it through Delegate_DubbingAnchor or Delegate_DubbingAnchorSample, asks the main
 * window to close this view and stops playback.
 */
using soldavik.Common;
using soldavik.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace soldavik.Views
{
    /// <summary>
    /// DubbingAnchor.xaml 的交互逻辑
    /// </summary>
    public partial class DubbingAnchor : UserControl
    {
        /// <summary>
        /// Looked up once, when the control is created, from the application's open windows.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Last plain anchor started by an audition, kept only so its isPlaying flag can be cleared
        /// later.
        /// </summary>
        private DubbingAnchorModel selectAnchorModel;

        /// <summary>
        /// Same role as selectAnchorModel, but for emotion samples, which are tracked separately.
        /// </summary>
        private DubbingAnchorSampleModel selectEmotionModel;

        public DubbingAnchor()
        {
            InitializeComponent();
            this.SizeChanged += DubbingAnchor_SizeChanged;
            AnchorViewModel viewModel = new AnchorViewModel();
            DataContext = viewModel;
            // The callback's argument is not read: whatever stopped, both tracked items are marked
            // as not playing so the play indicators in the list turn off.
            Delegate_PlayAnchorStopped.Get += current => {
                if (selectAnchorModel != null)
                {
                    selectAnchorModel.isPlaying = false;
                }
                if (selectEmotionModel != null)
                {
                    selectEmotionModel.isPlaying = false;
                }
            };
        }

        private void AnchorList_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the anchor list clears the search box.
            searchAnchorTextBox.Clear();
        }

        /// <summary>
        /// Keeps the root panel at a fixed share of this control's size, e.g. 1000 x 800 gives 740
        /// x 544.
        /// </summary>
        private void DubbingAnchor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double windowWidth = this.ActualWidth;  // 获取窗口的实际宽度
            double windowHeight = this.ActualHeight;  // 获取窗口的实际高度

            dubbingAnchorRoot.Width = windowWidth * 0.74;
            dubbingAnchorRoot.Height = windowHeight * 0.68;
        }

        //关闭播音主播选择界面
        private void Close(object sender, RoutedEventArgs e)
        {
            Utils.DialogUtil.CloseAnchorDialog();
            StopPlay();
        }

        private void StopPlay()
        {
            // The shared player is disposed rather than paused, and then both tracked items lose
            // their playing state.
            Utils.NAudioPlayerAnchorUtil.Instance.Dispose();

            if (selectAnchorModel != null)
            {
                selectAnchorModel.isPlaying = false;
            }

            if (selectEmotionModel != null)
            {
                selectEmotionModel.isPlaying = false;
            }
        }

        /// <summary>
        /// Works as a toggle. Clicking the item that is playing stops the player. Clicking any
        /// other item clears the previous item's flag, plays this item's url and records it as the
        /// current one.
        /// </summary>
        private void NonEmotionalAnchor_Audition(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the list item bound to that row.
            DubbingAnchorModel dubbingAnchorModel = (sender as FrameworkElement).DataContext as DubbingAnchorModel;
            if (dubbingAnchorModel.isPlaying == true)
            {
                Utils.NAudioPlayerAnchorUtil.Instance.Dispose();
                dubbingAnchorModel.isPlaying = false;
            }
            else
            {
                if (selectAnchorModel != null)
                {
                    selectAnchorModel.isPlaying = false;
                }
                dubbingAnchorModel.isPlaying = true;
                Utils.NAudioPlayerAnchorUtil.Instance.Play(dubbingAnchorModel.url, true);
                selectAnchorModel = dubbingAnchorModel;
            }
        }

        private async void NonEmotionalAnchor_Use(object sender, MouseButtonEventArgs e)
        {
            DubbingAnchorModel dubbingAnchorModel = (sender as FrameworkElement).DataContext as DubbingAnchorModel;

            // Assigning Send hands the chosen anchor to whatever listens on
            // Delegate_DubbingAnchor; closing and stopping come after that.
            Delegate_DubbingAnchor.Send = dubbingAnchorModel;
            _mainWindow.CloseDubbingAnchor();
            StopPlay();
        }

        /// <summary>
        /// Same toggle as NonEmotionalAnchor_Audition, but it tracks selectEmotionModel.
        /// </summary>
        private void EmotionalAnchor_Audition(object sender, MouseButtonEventArgs e)
        {
            DubbingAnchorSampleModel dubbingAnchorModel = (sender as FrameworkElement).DataContext as DubbingAnchorSampleModel;

            if (dubbingAnchorModel.isPlaying == true)
            {
                Utils.NAudioPlayerAnchorUtil.Instance.Dispose();
                dubbingAnchorModel.isPlaying = false;
            }
            else
            {
                if (selectEmotionModel != null)
                {
                    selectEmotionModel.isPlaying = false;
                }
                dubbingAnchorModel.isPlaying = true;
                Utils.NAudioPlayerAnchorUtil.Instance.Play(dubbingAnchorModel.url, true);
                selectEmotionModel = dubbingAnchorModel;
            }
            // Marks the mouse event handled so it stops here and does not also reach handlers on
            // enclosing elements.
            e.Handled = true;
        }

        private void EmotionalAnchor_Use(object sender, RoutedEventArgs e)
        {
            DubbingAnchorSampleModel dubbingAnchorModel = (sender as FrameworkElement).DataContext as DubbingAnchorSampleModel;
            Delegate_DubbingAnchorSample.Send = dubbingAnchorModel;
            _mainWindow.CloseDubbingAnchor();
            StopPlay();
        }

        /// <summary>
        /// Favourite and unfavourite clicks pass the row's anchor to the view model. The emotion
        /// variants below also read a DubbingAnchorModel.
        /// </summary>
        private void Collection(object sender, RoutedEventArgs e)
        {
            DubbingAnchorModel model = (sender as FrameworkElement).DataContext as DubbingAnchorModel;
            ((AnchorViewModel)this.DataContext).Collection(model);
        }

        private void NonCollection(object sender, RoutedEventArgs e)
        {
            DubbingAnchorModel model = (sender as FrameworkElement).DataContext as DubbingAnchorModel;
            ((AnchorViewModel)this.DataContext).CancelCollection(model);
        }


        private void Collection_emotion(object sender, RoutedEventArgs e)
        {
            DubbingAnchorModel model = (sender as FrameworkElement).DataContext as DubbingAnchorModel;
            ((AnchorViewModel)this.DataContext).Collection_emotion(model);
        }

        private void NonCollection_emotion(object sender, RoutedEventArgs e)
        {
            DubbingAnchorModel model = (sender as FrameworkElement).DataContext as DubbingAnchorModel;
            ((AnchorViewModel)this.DataContext).CancelCollection_emotion(model);
        }
    }
}
