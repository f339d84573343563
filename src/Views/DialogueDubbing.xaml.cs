/*
 * Builds a multi-speaker dialogue for speech synthesis. The user picks a voice through delegate
 * events, types a line and adds it, and each added line is synthesized at once via
 * NewRequestApi.synth and kept, with its audio URL, in an observable list bound to the view. Rows
 * can be auditioned, edited, reordered, copied or deleted. Preview and "send to synthesis" both
 * fetch a fresh taskId, re-synthesize every row in list order as a numbered frame through synthV2,
 * then call connectAudio to join the frames. Preview plays the joined audio plus optional
 * background music, while sending passes a TransferData to the main window. The fields
 * anchorModel, backgroundMusicModel, isEdit and dialogueAnchorEdit are shared across these
 * handlers.
 */
using Aliyun.OSS;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.Formula.Functions;
using soldavik.Api;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace soldavik.Views
{
    /// <summary>
    /// DialogueDubbing.xaml 的交互逻辑
    /// </summary>
    public partial class DialogueDubbing : UserControl
    {

        /// <summary>
        /// Kept current by Text_SelectionChanged. PolyphonicWord only proceeds when it holds
        /// exactly one character, and SelectedPinyin writes it back into the replacement tag.
        /// </summary>
        private string selectedText = "";

        /// <summary>
        /// Default voice, used until a Delegate_DubbingAnchor or Delegate_DubbingAnchorSample event
        /// replaces it. Its icon and name are shown on load when no anchor is displayed yet.
        /// </summary>
        private AnchorModel anchorModel = new AnchorModel(
            "tx_101018",
            "智靖",
            "https://cdn.dubbing.example/app/anchor_icon1/man_153.png",
            "0", "0", "", "", "") ;

        /// <summary>
        /// Stays null until one of the background music delegates fires. A null model or an empty
        /// url means preview plays no music and SplitText passes an empty string.
        /// </summary>
        public BackgroundMusicModel backgroundMusicModel;
        /// <summary>
        /// Resolved once, when the field is initialized, from the application's open windows. It is
        /// used for navigation, popups and the loading overlay.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Row order is the spoken order. PrePlay and ShowSynth send row i as frame i, so
        /// reordering the rows reorders the final audio.
        /// </summary>
        private ObservableCollection<DialogueAnchor> dialogueAnchors = new ObservableCollection<DialogueAnchor>();

        /// <summary>
        /// Set by DialogueEdit so that the next add updates dialogueAnchorEdit instead of appending
        /// a row. A successful SynthDialogue clears it, and so do the move-down, copy and delete
        /// handlers.
        /// </summary>
        private bool isEdit = false;

        /// <summary>
        /// Row chosen by DialogueEdit. It is read only while isEdit is true.
        /// </summary>
        private DialogueAnchor dialogueAnchorEdit;

        //记录此次配音任务的taskId
        private string taskId;

        /// <summary>
        /// Subscribes to the layout, load and unload events and binds the list to dialogueAnchors.
        /// It also attaches handlers to the delegate events that deliver voice and music choices
        /// from other views.
        /// </summary>
        public DialogueDubbing()
        {
            InitializeComponent();
            this.SizeChanged += DialogueDubbing_SizeChanged;
            dialogueAnchorList.ItemsSource = dialogueAnchors;
            this.Loaded += DialogueDubbing_Loaded;
            this.Unloaded += DialogueDubbing_Unloaded;


            DialogueDubbingViewModel DDModel = new DialogueDubbingViewModel();
            this.DataContext = DDModel;


            // A plain anchor choice replaces anchorModel. Rows added earlier keep the AnchorModel
            // reference they were created with, so they keep their old voice.
            Delegate_DubbingAnchor.Get += (dubbingAnchorModel_) =>
            {

                anchorModel = new AnchorModel(
            dubbingAnchorModel_.id,
            dubbingAnchorModel_.name,
            dubbingAnchorModel_.icon,
            dubbingAnchorModel_.issvip, "0", "", "", "");
                // The icon must be an absolute URI, or the Uri constructor throws.
                anchorIcon.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(dubbingAnchorModel_.icon, UriKind.Absolute));
                anchorName.Text = dubbingAnchorModel_.name;
                anchorName.ToolTip = dubbingAnchorModel_.name;

            };
            // A sample (styled) choice passes "1" for both the fourth and fifth constructor
            // arguments, along with the sample's degree and style. The label combines the anchor
            // name and the sample name, for example "A-B".
            Delegate_DubbingAnchorSample.Get += (dubbingAnchorSampleModel_) =>
            {

                anchorModel = new AnchorModel(
            dubbingAnchorSampleModel_.id,
            dubbingAnchorSampleModel_.name,
            dubbingAnchorSampleModel_.icon,
            "1","1", dubbingAnchorSampleModel_.name, dubbingAnchorSampleModel_.degree, dubbingAnchorSampleModel_.style);
                anchorIcon.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(dubbingAnchorSampleModel_.icon, UriKind.Absolute));
                anchorName.Text = dubbingAnchorSampleModel_.anchorName + "-" + dubbingAnchorSampleModel_.name;
                anchorName.ToolTip = dubbingAnchorSampleModel_.anchorName + "-" + dubbingAnchorSampleModel_.name;

            };

            // Both music delegates store the model in the same way and show its name.
            Delegate_BackgroundMusic.Get += (backgroundMusicModel_) =>
            {
                backgroundMusicModel = backgroundMusicModel_;
                backgroundMusicName.Text = backgroundMusicModel_.name;
            };

            Delegate_BackgroundMusic_.Get += (backgroundMusicModel_) =>
            {
                backgroundMusicModel = backgroundMusicModel_;
                backgroundMusicName.Text = backgroundMusicModel_.name;

            };

            // When dialogue playback stops, the same reset as the stop button runs, so the preview
            // button comes back.
            Delegate_DialoguePlayStopped.Get += (string text) =>
            {
                Playing(null, null);
            };



        }


        //退出时，停止播放
        private void DialogueDubbing_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposes all three players so nothing keeps playing after the control leaves the
            // tree.
            Playing(null, null);
        }


        //初始化对话数据
        public async void InitData()
        {

            // Waits for a new server taskId before it clears the list. Because the method is async
            // void, callers cannot wait for the list to be cleared.
            taskId = await GetSplitTaskId();

            dialogueAnchors.Clear();//清空对话列表
            dialogueAnchorList.ItemsSource = dialogueAnchors;
            dialogueAnchorList.UpdateLayout();
        }


        //进入页面时，播放状态默认未使用。
        private void DialogueDubbing_Loaded(object sender, RoutedEventArgs e)
        {

            // Always starts in the idle state, with only the preview button visible.
            ChangePlayStatus("-1");
            // Fills in the default anchor only when the label is still empty, so a voice chosen
            // before loading is not overwritten.
            if (anchorName.Text == "")
            {
                anchorIcon.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(anchorModel.icon, UriKind.Absolute));
                anchorName.Text = anchorModel.name;
                anchorName.ToolTip = anchorModel.name;
            }

        }



        //页面宽度变化时，调整dialogueContent的宽度
        private void DialogueDubbing_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = this.ActualWidth;
            double height = this.ActualHeight;
            // The input box follows the control at 80% of its width, for example 1000 px wide
            // gives an 800 px box.
            text.Width = width * 0.8;

        }


        //展示主播列表，并释放试听的声音
        private void ShowAnchor(object sender, RoutedEventArgs e)
        {

            // Closes the SVIP popup and disposes the audition player before it opens the anchor
            // list.
            showSvipSavePopup.IsOpen = false;
            _mainWindow.ShowDubbingAnchor();
            NAudioPlayerUtil.Instance.Dispose();


        }


        //展示配乐列表,释放试听声音
        private void ShowBackground(object sender, RoutedEventArgs e)
        {

            _mainWindow.ShowBackgroundMusic();
            NAudioPlayerUtil.Instance.Dispose();


        }


        //对话试听
        private void DialogueAudition(object sender, RoutedEventArgs e)
        {
            // Auditioning needs an active output device. Otherwise a message is shown and nothing
            // plays.
            if (CheckAudioDevice() == false)
            {

                return;
            }
            ChangePlayStatus("0");
            // The clicked button's DataContext is the row's DialogueAnchor, whose url was stored
            // when the row was synthesized.
            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;

            NAudioDialoguePlayerUtil.Instance.Play(dialogueAnchor.url);

            // The playing state is set right after Play is called. The
            // Delegate_DialoguePlayStopped handler later returns the buttons to idle.
            ChangePlayStatus("1");


        }


        //对话编辑
        private void DialogueEdit(object sender, RoutedEventArgs e)
        {


            // Loads the row text into the input box and remembers the row. The next
            // AddDialogueAnchor re-synthesizes that row in place.
            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;
            text.Text = dialogueAnchor.text;

            isEdit = true;

            dialogueAnchorEdit = dialogueAnchor;
        }


        //对话上移
        private void DialogueUpMove(object sender, RoutedEventArgs e)
        {

            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;
            // Index 0 cannot move up, and a row not found (-1) is ignored. For example, index 2 is
            // removed and reinserted at 1.
            int currentIndex = dialogueAnchors.IndexOf(dialogueAnchor);
            if (currentIndex > 0 && currentIndex <= dialogueAnchors.Count - 1)
            {
                dialogueAnchors.RemoveAt(currentIndex);
                dialogueAnchors.Insert(currentIndex - 1, dialogueAnchor);
            }

        }


        //对话下移
        private void DialogueDownMove(object sender, RoutedEventArgs e)
        {
            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;
            int currentIndex = dialogueAnchors.IndexOf(dialogueAnchor);
            // The last row cannot move down. With 3 rows, index 1 is removed and reinserted at 2.
            if (currentIndex >= 0 && currentIndex < dialogueAnchors.Count - 1)
            {
                dialogueAnchors.RemoveAt(currentIndex);
                dialogueAnchors.Insert(currentIndex + 1, dialogueAnchor);
            }

            isEdit = false;

        }


        //对话复制
        private void DialogueCopy(object sender, RoutedEventArgs e)
        {
            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;
            // Copies only the row's text, not its audio.
            Clipboard.SetDataObject(dialogueAnchor.text);
            isEdit = false;

        }



        //对话删除
        private void DialogueDelete(object sender, RoutedEventArgs e)
        {

            DialogueAnchor dialogueAnchor = (sender as FrameworkElement).DataContext as DialogueAnchor;
            int currentIndex = dialogueAnchors.IndexOf(dialogueAnchor);
            // Removes the row only when it is found in the list.
            if (currentIndex >= 0 && currentIndex <= dialogueAnchors.Count - 1)
            {
                dialogueAnchors.RemoveAt(currentIndex);
            }

            isEdit = false;

        }


        //清空全部已配字
        private void ClearDialogueAnchors(object sender, RoutedEventArgs e)
        {

            // Only a Yes answer clears the list, and the cleared rows cannot be brought back.
            MessageBoxResult result = MessageBox.Show("是否确定清空文本？", "配音鱼", MessageBoxButton.YesNo);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    dialogueAnchors.Clear();
                    dialogueAnchorList.ItemsSource = dialogueAnchors;
                    dialogueAnchorList.UpdateLayout();
                    break;
                case MessageBoxResult.No:
                    break;

            }

        }





        /// <summary>
        /// Filters the input text. Text longer than 300 characters goes to the server's splitText,
        /// which returns the frame count, the text segments and a taskId. Shorter text becomes a
        /// single frame with an empty taskId. The URL array is created empty, one slot per frame.
        /// </summary>
        private async Task<SplitDataModel> SplitText()
        {
            var dubbingText = FilterTextUtil.filterText(text.Text);
            if (dubbingText.Length > 300)
            {
                var param = new JObject
                {
                    { "text", dubbingText }
                };
                var result = await NewRequestApi.splitText(param);
                int totalFrames = (int)result["totalFrames"];

                var serverUriTokens = result["serverUri"];
                // Null entries become null strings and are dropped by OfType, so textArray can be
                // shorter than totalFrames.
                var serverUriStrings = serverUriTokens.Select(j => (string)j);
                string[] textArray = serverUriStrings.OfType<string>().ToArray();

                // The slots are left null here and are meant to receive one audio URL per frame.
                string[] urlArray = new string[totalFrames];
                string taskId = result["taskId"].ToString();
                SplitDataModel splitDataModel = new SplitDataModel(1, 1, totalFrames, textArray, urlArray, taskId, backgroundMusicModel == null ? "" : backgroundMusicModel.url, "");
                return splitDataModel;


            }
            else
            {
                SplitDataModel splitDataModel = new SplitDataModel(1, 1, 1, new string[] { dubbingText }, new string[1], "", backgroundMusicModel == null ? "" : backgroundMusicModel.url, "");
                return splitDataModel;
            }

        }

        /// <summary>
        /// Sends splitText with empty text only to obtain a taskId. All frames of one preview or
        /// send share that id, so connectAudio can join them.
        /// </summary>
        private async Task<string> GetSplitTaskId()
        {

           
                var param = new JObject
                {
                    { "text", "" }
                };
                var result = await NewRequestApi.splitText(param);
  

                string taskId = result["taskId"].ToString();

                return taskId;

 

        }



        //添加对话
        private async void AddDialogueAnchor(object sender, RoutedEventArgs e)
        {
            //判断是否登录
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                // A missing or empty user id first tries the guest login. The login popup appears
                // only when that login fails.
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }


            //判断是否是会员

            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                // Adding lines requires vipstatus "1"; otherwise the VIP popup opens.
                _mainWindow.ShowVipPopup(null, null);
                return;
            }


            if ("" == text.Text.Trim())
            {
                MessageBox.Show("请输入配音内容");
                return;
            }

            //判断是普通话是金牌主播
            if (anchorModel.issvip == "1" && UserInfo.GetSettingString("vipstatus") != "1")
            {
                showSvipSavePopup.IsOpen = true;
                return;

            }

            // Sums the characters of all existing rows. In edit mode this still counts the edited
            // row's old text.
            int textCount = 0;
            for (int i = 0; i < dialogueAnchors.Count; i++)
            {
                textCount += dialogueAnchors[i].text.Length;
            }
            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1" && textCount + text.Text.Length > 500)
            {
                MessageBox.Show("非会员限制500字");
                return;
            }
            // The cap uses the existing total plus the raw box length, for example 9800 + 300 =
            // 10100, which is rejected.
            if (textCount + text.Text.Length > 10000)
            {
                MessageBox.Show("会员限制10000字");
                return;
            }

            // The loading overlay stays up until SynthDialogue returns, and it is closed on both
            // success and failure.
            _mainWindow.ShowLoadingSynth();
            //拉取对话列表
            if (!isEdit)
            {
                // The new row stores its side (left = "0", right = "1"), the filtered text, the
                // slider speed rounded to a whole number, and the current anchor.
                dialogueAnchors.Add(new DialogueAnchor
                {
                    way = leftWay.IsChecked == true ? "0" : "1",
                    text = FilterTextUtil.filterText(text.Text),
                    speed = Convert.ToInt32(speechSpeed.Value).ToString(),
                    anchorModel = anchorModel
                });

            }
            else
            {
                // In edit mode the existing row is updated through its Text member with the
                // unfiltered box text, and no row is added.
                dialogueAnchorEdit.Text = text.Text;
            }

            // SynthDialogue reads either the last row or the edited row, so the row must be in
            // place before this call.
            bool isSynthSuccess = await SynthDialogue();
            _mainWindow.CloseLoadingSynth();

            if (!isSynthSuccess)
            {
                if (!isEdit)
                {
                    // On failure the row just appended is removed. In edit mode the changed text
                    // stays and isEdit remains set.
                    dialogueAnchors.RemoveAt(dialogueAnchors.Count - 1);
                }

                return;
            }

            dialogueAnchorList.ItemsSource = dialogueAnchors;
            dialogueAnchorList.UpdateLayout();


            // Switches sides after each success, so consecutive lines alternate between left and
            // right speakers.
            if (leftWay.IsChecked == true)
            {
                leftWay.IsChecked = false;
                rightWay.IsChecked = true;
            }
            else
            {
                leftWay.IsChecked = true;
                rightWay.IsChecked = false;
            }

            // The input is cleared only after a successful synthesis, so failed text can be
            // retried.
            text.Text = "";



        }


        //配音预览
        private async void PrePlay(object sender, RoutedEventArgs e)
        {

            // Same login and VIP gate as adding a line.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }



            //判断是否是会员
            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }

            if (dialogueAnchors.Count == 0)
            {
                MessageBox.Show("请输入配音内容");
                return;
            }

            if (CheckAudioDevice() == false)
            {

                return;
            }


            // Shows the loading state while every row is synthesized again.
            ChangePlayStatus("0");

            // Each preview uses a new taskId, so the stored row URLs are not reused here.
            string taskId = await GetSplitTaskId();

            for (int i = 0; i < dialogueAnchors.Count; i++)
            {

                // Frames are sent one at a time, in order, with zero-based string indices. With 3
                // rows they are "0","1","2" of "3". The first failure stops the loop and resets to
                // idle.
                bool isFrameSynthSuccess = await SynthDialogueFrame($"{i}", $"{dialogueAnchors.Count}", taskId, dialogueAnchors[i]);
                if (!isFrameSynthSuccess)
                {
                    ChangePlayStatus("-1");
                    return;
                }
                

                if (i == dialogueAnchors.Count - 1)
                {
                    // Joining runs only after the last frame has been synthesized.
                    JObject result = await getIntactUrl(dialogueAnchors.Count,  taskId);

                    if (result == null)
                    {
                        ChangePlayStatus("-1");
                        return;
                    }
                    string intactOssUrl = result["aigcMp3Path"].ToString();
                    NAudioDialoguePlayerUtil.Instance.Play(intactOssUrl);
                    // The version is captured right after Play. If it changes, or playback stops,
                    // during the 2 second wait, the music is skipped, so a stopped or replaced
                    // preview gets no music.
                    int playbackVersion = NAudioDialoguePlayerUtil.Instance.PlaybackVersion;

                    if (backgroundMusicModel != null)
                    {
                        if ("" != backgroundMusicModel.url)
                        {
                            await Task.Delay(2000);
                            if (playbackVersion != NAudioDialoguePlayerUtil.Instance.PlaybackVersion ||
                                !NAudioDialoguePlayerUtil.Instance.IsPlaying)
                            {
                                return;
                            }

                            NAudioBgmPlayerUtil.Instance.Play(backgroundMusicModel.url);
                        }
                    }

                    ChangePlayStatus("1");
                }
            }



        }


        //播放完成，恢复预览功能
        private void Playing(object sender, RoutedEventArgs e)
        {
            // Disposes the audition, background music and dialogue players, then shows the preview
            // button again. It serves the stop button, unloading and the playback-stopped event.
            NAudioPlayerUtil.Instance.Dispose();
            NAudioBgmPlayerUtil.Instance.Dispose();
            NAudioDialoguePlayerUtil.Instance.Dispose();
            ChangePlayStatus("-1");




        }


        //播放完成时回调
        private async void PlayStopped()
        {
        }


        /// <summary>
        /// Asks connectAudio to join frames 0..totalFrames-1 of the task, marking the last one as
        /// current, for example currentFrame 2 with totalFrame 3. A null response shows an error
        /// and returns null.
        /// </summary>
        private async Task<JObject> getIntactUrl(int totalFrames, string taskId)
        {
            //获取完整的合成音频
            var advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");

            var param = new JObject
                {
                    { "advance", advance },
                    { "currentFrame", totalFrames - 1 },
                    { "totalFrame", totalFrames },
                    { "taskId", taskId }
                };



            var result = await NewRequestApi.connectAudio(param);

            if (result == null)
            {
                MessageBox.Show("获取完整音频失败，请重试！");
                return null;
            }

            return result;


        }

        /// <summary>
        /// Synthesizes a single row for add or edit. The voice is the current anchorModel, or the
        /// edited row's own anchor in edit mode. The speed always comes from the slider's current
        /// value.
        /// </summary>
        private async Task<bool> SynthDialogue()
        {
            //使用主播
            AnchorModel model = anchorModel;
            if (isEdit)
            {
                model = dialogueAnchorEdit.anchorModel;
            }

            var advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");

            // When isEmotion is "0", the request sends isEmotion 0 with empty degree and style.
            // Any other value sends 1 with the model's degree and style.
            var param = new JObject
                {
                    { "advance", advance },
                    { "anchor", model.id },
                    { "anchorVolume", 100 },
                    { "speed", Convert.ToInt32(speechSpeed.Value) },
                    { "bgMusic", "" },
                    { "gender", "" },


                    { "isEmotion", model.isEmotion =="0" ? 0:1 },
                    { "degree", model.isEmotion =="0" ? "" : model.degree },
                    { "style", model.isEmotion =="0" ? "" : model.style}
                };




            if (!isEdit)
            {
                param.Add("text", dialogueAnchors.Last().text);

            }
            else
            {
                param.Add("text", dialogueAnchorEdit.text);

            }





            var result = await NewRequestApi.synth(param);

            if (result == null)
            {
                return false;
            }

            string aigcMp3Path = result["aigcMp3Path"].ToString();

            if (!isEdit)
            {
                // Last() is the row that AddDialogueAnchor appended just before this call.
                dialogueAnchors.Last().url = aigcMp3Path;
            }
            else
            {

                dialogueAnchorEdit.url = aigcMp3Path;
                // Edit mode ends only on success, so a failed edit can be retried.
                isEdit = false;
            }
            return true;
        }

        /// <summary>
        /// Like SynthDialogue, but sent through synthV2 under a taskId, as the frame at index
        /// Count-1 of Count.
        /// </summary>
        private async Task<bool> Synth(string taskId)
        {
            //使用主播
            AnchorModel model = anchorModel;
            if (isEdit)
            {
                model = dialogueAnchorEdit.anchorModel;
            }

            var advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");

            var param = new JObject
                {
                    { "advance", advance },
                    { "anchor", model.id },
                    { "anchorVolume", 100 },
                    { "speed", Convert.ToInt32(speechSpeed.Value) },
                    { "bgMusic", "" },
                    { "gender", "" },


                    { "isEmotion", model.isEmotion =="0" ? 0:1 },
                    { "degree", model.isEmotion =="0" ? "" : model.degree },
                    { "style", model.isEmotion =="0" ? "" : model.style},

                    { "currentFrame", dialogueAnchors.Count - 1 },
                    { "totalFrame", dialogueAnchors.Count }
                };




            if (!isEdit)
            {
                param.Add("text", dialogueAnchors.Last().text);


            }
            else
            {
                param.Add("text", dialogueAnchorEdit.text);

            }

          
            param.Add("taskId", taskId);


            var result = await NewRequestApi.synthV2(param);


            if (result == null)
            {
                return false;
            }
            // A response without a "code" field counts as success. A code other than "200" shows
            // the server message and fails.
            if (result.ContainsKey("code"))
            {
                if ("200" != result["code"].ToString())
                {
                    MessageBox.Show(result["message"].ToString());
                    return false;
                }
            }


            string aigcMp3Path = result["aigcMp3Path"].ToString();

            if (!isEdit)
            {
                dialogueAnchors.Last().url = aigcMp3Path;
            }
            else
            {

                dialogueAnchorEdit.url = aigcMp3Path;
                isEdit = false;
            }
            return true;
        }

        /// <summary>
        /// Synthesizes one stored row as one frame of a multi-part task. It uses the row's own
        /// anchor and saved speed string rather than the current UI values, and it flags the
        /// request as dialogue.
        /// </summary>
        private async Task<bool> SynthDialogueFrame(string currentFrame, string totalFrame, string taskId, DialogueAnchor dialogueAnchor)
        {
            //使用主播

            var advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");

            var param = new JObject
                {
                    { "advance", advance },
                    { "anchor", dialogueAnchor.anchorModel.id },
                    { "anchorVolume", 100 },
                    { "speed", dialogueAnchor.speed },
                    { "bgMusic", "" },
                    { "gender", "" },


                    { "isEmotion", dialogueAnchor.anchorModel.isEmotion =="0" ? 0:1 },
                    { "degree", dialogueAnchor.anchorModel.isEmotion =="0" ? "" : dialogueAnchor.anchorModel.degree },
                    { "style", dialogueAnchor.anchorModel.isEmotion =="0" ? "" : dialogueAnchor.anchorModel.style},

                    { "currentFrame", currentFrame},
                    { "totalFrame", totalFrame}


                };





            param.Add("text", dialogueAnchor.text);

            param.Add("taskId", taskId);
            param.Add("dialogue", true);


            var result = await NewRequestApi.synthV2(param);


            if (result == null)
            {
                return false;
            }
            // Same rule as Synth: a missing code counts as success, and any code other than "200"
            // shows the message and returns false.
            if (result.ContainsKey("code"))
            {
                if ("200" != result["code"].ToString())
                {
                    MessageBox.Show(result["message"].ToString());
                    return false;
                }
            }


            string aigcMp3Path = result["aigcMp3Path"].ToString();


            // Only success is reported. The joined audio is fetched later by getIntactUrl.
            return true;
        }


        //判断可用音频设备，避免播放时，导致客户端奔溃
        public bool CheckAudioDevice()
        {
            // Counts active render endpoints. The using declaration disposes the enumerator when
            // the method returns.
            using var mDevEnum = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            var enumerator = mDevEnum.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
            if (enumerator.Count > 0)
            {
                return true;
            }
            else
            {
                MessageBox.Show("系统暂无可用音频设备导致本次播放失败，建议检查耳机等设备是否接入、检查声卡驱动、重启客户端或重启电脑");
                return false;
            }
        }




        /// <summary>
        /// "-1" shows preview (idle), "0" shows loading and "1" shows playing. Any other value
        /// leaves the visibility unchanged.
        /// </summary>
        private void ChangePlayStatus(string status)
        {
            if (status == "-1")
            {
                prePlay.Visibility = Visibility.Visible;
                playLoading.Visibility = Visibility.Hidden;
                playing.Visibility = Visibility.Hidden;
            }
            else if (status == "0")
            {
                prePlay.Visibility = Visibility.Hidden;
                playLoading.Visibility = Visibility.Visible;
                playing.Visibility = Visibility.Hidden;
            }
            else if (status == "1")
            {
                prePlay.Visibility = Visibility.Hidden;
                playLoading.Visibility = Visibility.Hidden;
                playing.Visibility = Visibility.Visible;
            }
        }


        //未登录或未开通会员的调整
        private bool CheckLoginAndVip()
        {
            // Returns false after opening the login or VIP popup, so a caller can simply stop.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return false;
                }

            }


            //判断是否是会员
            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return false;

            }
            return true;
        }

        private bool CheckLoginAndSVip()
        {
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return false;
                }

            }

            // The VIP popup opens only when the current anchor's isEmotion is "0" and the user's
            // vipstatus is not "1".
            if (anchorModel.isEmotion == "0" && soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return false;

            }

            return true;
        }

        private void ShowSvipPopup(object sender, RoutedEventArgs e)
        {

            // Closes the SVIP prompt before opening the VIP popup, so the two do not overlap.
            showSvipSavePopup.IsOpen = false;
            _mainWindow.ShowVipPopup(null, null);
            return;
        }


        //发送到语音合成
        private async void ShowSynth(object sender, RoutedEventArgs e)
        {
            // Same login and VIP gate as preview.
            if (UserInfo.GetSettingString("userid") == null || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }

            //判断是否是会员
            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return;
            }

            if (dialogueAnchors.Count == 0)
            {
                MessageBox.Show("请输入配音内容");
                return;
            }


            if (soldavik.Utils.UserInfo.GetSettingString("vipstatus") != "1")
            {
                bool issvip = false;
                foreach (var anchor in dialogueAnchors)
                {
                    if (anchor.anchorModel.issvip.Equals("1"))
                    {
                        issvip = true;
                        break;
                    }
                }

                if (issvip)
                {
                    MessageBox.Show("对话中有金牌主播，开通会员！");
                    return;

                }


            }






            // Stops any playback before the long synthesis run starts.
            Playing(null, null);

            _mainWindow.ShowLoadingSynth();

            // A fresh taskId groups this run's frames.
            string taskId = await GetSplitTaskId();
            //合成所有的对话
            string totalText = "";
            for (int i = 0; i < dialogueAnchors.Count; i++)
            {
                // The combined text puts a comma after every row, for example rows "A" and "B"
                // give "A,B,".
                totalText = totalText + dialogueAnchors[i].text + ",";
                bool isFrameSynthSuccess = await SynthDialogueFrame($"{i}", $"{dialogueAnchors.Count}", taskId, dialogueAnchors[i]);
                if (!isFrameSynthSuccess)
                {
                    // The loading overlay is closed on every exit path, including failures.
                    _mainWindow.CloseLoadingSynth();
                    return;
                }

                if (i == dialogueAnchors.Count - 1)
                {



                    JObject result = await getIntactUrl(dialogueAnchors.Count, taskId);
                    if (result == null)
                    {
                        _mainWindow.CloseLoadingSynth();
                        return;
                    }

                    _mainWindow.CloseLoadingSynth();

                    string aigcMp3Path = result["aigcMp3Path"].ToString();

                    string intactOssUrl = result["intactOssUrl"].ToString();
                    // The transfer uses the first row's anchor id, name and speed, the combined
                    // text and the joined audio path. The stored OSS URL is then taken from
                    // intactOssUrl.
                    var transferData = new TransferData(dialogueAnchors[0].anchorModel.id, dialogueAnchors[0].anchorModel.name, dialogueAnchors[0].speed, totalText, aigcMp3Path, "0");
                    transferData.ossMp3Url = intactOssUrl;

                    // The data is published before the synthesis view is shown, so that view can
                    // read it.
                    Delegate_TransferData.Send = transferData;

                    _mainWindow.ShowSynth();

                }
            }





        }

        private void CloseNotify(object sender, MouseButtonEventArgs e)
        {
            // Only hides the notice, and nothing in this control shows it again.
            notify.Visibility = Visibility.Hidden;
        }

        private void InsertPause(object sender, RoutedEventArgs e)
        {
            // The popup's items call SelectedPauseTime.
            InsertPausePopup.IsOpen = true;
        }


        //处理多音字
        private void PolyphonicWord(object sender, RoutedEventArgs e)
        {

            //获取选中的文本，判断是否是单字，多音字词组大于等于2个字的识别不精准
            if (selectedText.Length != 1)
            {

                // Multi-character selections are rejected because readings for phrases are
                // unreliable.
                MessageBox.Show("请先指定内容，使用单字进行识别");
            }
            else
            {
                ArrayList list = PinyinUtil.GetPinYinArray(selectedText);
                if (list == null)
                {
                    // A null result from PinyinUtil returns silently, without a message.
                    return;
                }

                // Only characters with more than one reading open the picker. Its height grows 35
                // per reading, for example 3 readings give a popup of 210 and a border of 200.
                if (list.Count > 1)
                {
                    PYItems.ItemsSource = list;
                    PinYinPopup.Height = 105 + list.Count * 35;
                    PinYinBorder.Height = 95 + list.Count * 35;

                    PinYinText.Text = "‘" + selectedText + "’";
                    PinYinPopup.IsOpen = true;
                }



            }
        }


        //选中插入的停顿时间
        private void SelectedPauseTime(object sender, RoutedEventArgs e)
        {
            string pauseTime = (sender as FrameworkElement).DataContext as string;
            // Inserts "[" + value + "]" at the caret without replacing any selected text.
            text.Text = text.Text.Insert(text.SelectionStart, "[" + pauseTime + "]");

            InsertPausePopup.IsOpen = false;

        }

        //选中的正确拼音
        private void SelectedPinyin(object sender, RoutedEventArgs e)
        {

            Button button = sender as Button;
            if (button != null)
            {
                // 获取按钮的 Content 属性值
                string buttonContentValue = button.Content.ToString();
                // Replaces the current selection with a "[character=pinyin]" tag built from
                // selectedText and the chosen button's content.
                PinYinPopup.IsOpen = false;


                //显示到文本的选中区域
                text.SelectedText = "[" + selectedText + "=" + buttonContentValue + "]";
            }

        }


        private void Text_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Tracks the selection on every change so PolyphonicWord can read it.
            TextBox textBox = sender as TextBox;
            selectedText = textBox.SelectedText;

        }
    }
}
