/*
 * Drives a text-to-speech editing panel. The user edits text with bracket tags for pauses,
 * polyphone readings and rhotic endings, picks an anchor, speed and background music, and then
 * previews or synthesizes the audio. Text longer than 300 characters is split into frames by the
 * server, and each frame is synthesized through a cache keyed by the request parameters. Preview
 * plays the frames in order and synthesizes one frame ahead, driven by the play-stopped callback.
 * Synth checks splitData and AudioKey after each await, so replies for text or settings that have
 * since changed are dropped. Text edits, speed changes and opening the anchor or music pickers
 * clear the cached full audio, so ShowSynth synthesizes again and, for several frames, joins them
 * through ConnectAudio before handing the result to the main window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;
using soldavik.Common;
using soldavik.Models;
using soldavik.Api;
using soldavik.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Linq;
using System.Threading.Tasks;

namespace soldavik.Views
{
    /// <summary>
    /// WorkSpace.xaml 的交互逻辑
    /// </summary>
    public partial class WorkSpace : UserControl
    {
        /// <summary>
        /// Clip-style anchor set through Delegate_DubbingAnchorSample; its id, degree, style and
        /// issrt are read only while isEmotionAnchor is true.
        /// </summary>
        private DubbingAnchorSampleModel dubbingAnchorSampleModel = null;

        /// <summary>
        /// Chosen background music; its url is copied into each new SplitDataModel as bgmUrl, so a
        /// change affects only splits built afterwards.
        /// </summary>
        public BackgroundMusicModel backgroundMusicModel = null;

        /// <summary>
        /// Frame list for the current preview, audition or synthesis run, replaced at the start of
        /// each run. Synth compares it by reference after each await to see whether a newer run has
        /// begun. Being static, it is shared by all WorkSpace instances.
        /// </summary>
        private static SplitDataModel splitData = null;

        /// <summary>
        /// Local path recorded from the last frame of a full synthesis; ShowSynth reuses it while
        /// fullAudioKey still matches, and it is cleared on text, speed, anchor-picker or
        /// music-picker changes.
        /// </summary>
        private string aigcMp3Path = null;

        /// <summary>
        /// Full-audio URL taken from the last frame's intactRawUrl field; an empty value forces
        /// ShowSynth to split and synthesize again.
        /// </summary>
        private string intactRawUrl = null;

        // 当前完整合成音频对应的文本/音色等 key
        private string fullAudioKey = null;

        /// <summary>
        /// Last selection captured by Text_SelectionChanged; the tag tools and AuditionSentence
        /// read this instead of the live selection.
        /// </summary>
        private string selectedText = "";

        private int selectionStart = 0;

        /// <summary>
        /// Decides which anchor model every key and request reads: true selects
        /// dubbingAnchorSampleModel, false selects dubbingAnchorModel.
        /// </summary>
        private bool isEmotionAnchor = false;

        /// <summary>
        /// Default anchor used until the user picks one; its id matches the tx_101018 fallback that
        /// AudioKey and Synth use when this field is null.
        /// </summary>
        private DubbingAnchorModel dubbingAnchorModel = new DubbingAnchorModel("tx_101018", "智靖", "1", "https://cdn.dubbing-voice.example/audio/voicepersion/tx_101018_i.mp3", "大家好，我是你们的录音主播智靖。大家都说我的低音很好听，很有磁性。喜欢我声音的朋友，快来试一试吧。", null, null, "1", "1,10,12", "zh", "低音炮,有磁性", "https://cdn.dubbing-voice.example/app/anchor_icon1/man_153.png", null, "0", "1", null, false, "0", "0", "0", "", "", false);

        // 同一参数的合成/拆分请求去重缓存：相同入参共用一次请求。
        // key 含用户ID 与请求参数；任务失败时移除以便重试。
        private readonly Dictionary<string, Task<SplitDataModel>> splitCache = new Dictionary<string, Task<SplitDataModel>>();
        /// <summary>
        /// Keyed by user id plus the compact request JSON; CachedSynth removes an entry when its
        /// task throws, returns null or returns a code other than 200.
        /// </summary>
        private readonly Dictionary<string, Task<JObject>> synthCache = new Dictionary<string, Task<JObject>>();

        /// <summary>
        /// First open MainWindow found at construction time; used to open popups, loading overlays
        /// and the synthesis page.
        /// </summary>
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        /// <summary>
        /// Character offset where the next Text_HighLighting search begins; it is reset to 0 for
        /// the first sentence and moved past each highlighted sentence.
        /// </summary>
        private int start = 0;

        /// <summary>
        /// Builds a compact JSON array of user id, text, emotion flag, anchor id, rounded speed,
        /// degree, style and issrt. Two calls give equal strings only when all of these match. The
        /// key therefore serves both as the split cache key and as the test for stale synthesis.
        /// Convert.ToInt32 rounds half to even, so slider values 2.4 and 2.5 both become 2 and
        /// share a key.
        /// </summary>
        private string AudioKey(string content)
        {
            return new JArray(UserInfo.GetSettingString("userid"),
                content, isEmotionAnchor,
                isEmotionAnchor ? dubbingAnchorSampleModel.id : (dubbingAnchorModel == null ? "tx_101018" : dubbingAnchorModel.id),
                Convert.ToInt32(speechSpeed.Value),
                isEmotionAnchor ? dubbingAnchorSampleModel.degree : "",
                isEmotionAnchor ? dubbingAnchorSampleModel.style : "",
                isEmotionAnchor ? dubbingAnchorSampleModel.issrt : (dubbingAnchorModel == null ? "1" : dubbingAnchorModel.issrt)).ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Hands out the same task for an identical request, so concurrent callers with the same
        /// parameters await one network call. A response without a code key counts as success and
        /// stays cached. A null result, a non-200 code or an exception is removed from the cache
        /// before it is returned or rethrown.
        /// </summary>
        private async Task<JObject> CachedSynth(JObject param)
        {
            string key = UserInfo.GetSettingString("userid") + ":" + param.ToString(Newtonsoft.Json.Formatting.None);
            if (!synthCache.TryGetValue(key, out var request))
            {
                request = NewRequestApi.synthV2(param);
                synthCache[key] = request;
            }
            try
            {
                JObject result = await request;
                // 失败结果不缓存，允许下次重试
                if (result == null || (result.ContainsKey("code") && result["code"].ToString() != "200"))
                    synthCache.Remove(key);
                return result;
            }
            catch
            {
                synthCache.Remove(key);
                throw;
            }
        }

        /// <summary>
        /// The play-stopped callback is subscribed here in the constructor, so sentence chaining
        /// works even before Loaded fires. Both full-audio paths start empty, which forces the
        /// first ShowSynth to synthesize.
        /// </summary>
        public WorkSpace()
        {
            InitializeComponent();
            DataContext = new CommonViewModel();
            // 通过自定义委托将音频播放 结束 之后相关逻辑移动到workspace中
            Delegate_PlayStopped.Get += delegate (string current)
            {
                // A value of "1" only resets the play buttons and stops the background music; any
                // other value advances to the next sentence through PlayStopped.
                if ("1" == current)
                {
                    ChangePlayStatus("-1");
                    NAudioBgmPlayerUtil.Instance.Dispose();
                }
                else
                {
                    PlayStopped();
                };
            };
            Loaded += new RoutedEventHandler(WorkSpace_Loaded);
            intactRawUrl = string.Empty;
            aigcMp3Path = string.Empty;
        }
        /// <summary>
        /// Wires the picker and template callbacks that update the anchor, background music and
        /// text. Each anchor callback also sets isEmotionAnchor, which decides which model later
        /// keys and requests read.
        /// </summary>
        private async void WorkSpace_Loaded(object sender, RoutedEventArgs e)
        {
            // 主播委托
            Delegate_DubbingAnchor.Get += delegate (DubbingAnchorModel dubbingAnchorModel_)
            {
                dubbingAnchorModel = dubbingAnchorModel_;
                isEmotionAnchor = false;
                anchorIcon.ImageSource = new BitmapImage(new Uri(dubbingAnchorModel_.icon, UriKind.Absolute));
                anchorName.Text = dubbingAnchorModel_.name;
                anchorName.ToolTip = dubbingAnchorModel_.name;
            };
            // 主播委托
            Delegate_DubbingAnchorSample.Get += delegate (DubbingAnchorSampleModel dubbingAnchorSampleModel_)
            {
                dubbingAnchorSampleModel = dubbingAnchorSampleModel_;
                isEmotionAnchor = true;
                anchorIcon.ImageSource = new BitmapImage(new Uri(dubbingAnchorSampleModel_.icon, UriKind.Absolute));
                anchorName.Text = dubbingAnchorSampleModel_.anchorName + "-" + dubbingAnchorSampleModel_.name;
                anchorName.ToolTip = dubbingAnchorSampleModel_.anchorName + "-" + dubbingAnchorSampleModel_.name;
            };
            // 背景音乐委托
            Delegate_BackgroundMusic.Get += delegate (BackgroundMusicModel backgroundMusicModel_)
            {
                backgroundMusicModel = backgroundMusicModel_;
                backgroundMusicName.Text = backgroundMusicModel_.name;
            };
            Delegate_BackgroundMusic_.Get += delegate (BackgroundMusicModel backgroundMusicModel_)
            {
                backgroundMusicModel = backgroundMusicModel_;
                backgroundMusicName.Text = backgroundMusicModel_.name;
            };
            // 文本委托
            Delegate_Text.Get += delegate (string text)
            {
                this.text.Text = text;
                _mainWindow.checkedMenu_1();
                // Calling Text_TextChanged directly recounts the characters, drops the cached full
                // audio and redraws the tag colors for the inserted text.
                Text_TextChanged(null, null);
            };
            // 主播委托 - 引导页
            Delegate_Anchor.Get += delegate (Edit_Anchor Edit_Anchor)
            {
                // Both id and name must be non-empty. The anchor is then looked up by id and name
                // together in the AnchorDataList setting. If parsing fails, the error is shown,
                // the list stays empty, the lookup returns null, and the current anchor is left
                // unchanged.
                string anchorId = Edit_Anchor.anchorId;
                string anchorName_ = Edit_Anchor.anchorName;
                if (anchorId != null && anchorId != "" && anchorName_ != null && anchorName_ != "")
                {
                    // 从本地获取主播列表
                    ObservableCollection<DubbingAnchorModel> anchorDataList = new ObservableCollection<DubbingAnchorModel>();
                    try
                    {
                        string anchorDataList_ = UserInfo.GetSettingString("AnchorDataList");
                        JArray jArray_anchorDataList = (JArray)Newtonsoft.Json.JsonConvert.DeserializeObject(anchorDataList_);
                        anchorDataList = jArray_anchorDataList.ToObject<ObservableCollection<DubbingAnchorModel>>();
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show(exception.Message);
                    }
                    DubbingAnchorModel selectedAnchor = anchorDataList.FirstOrDefault(anchor => anchor.id == anchorId && anchor.name == anchorName_);
                    if (selectedAnchor == null) return;
                    dubbingAnchorModel = selectedAnchor;
                    // 设置隐藏的值
                    isEmotionAnchor = false;
                    anchorIcon.ImageSource = new BitmapImage(new Uri(selectedAnchor.icon, UriKind.Absolute));
                    anchorName.Text = selectedAnchor.name;
                    anchorName.ToolTip = selectedAnchor.name;
                }
            };
        }
        /// <summary>
        /// Stores the selection on every change, so the toolbar handlers read the last selection
        /// from selectedText and selectionStart.
        /// </summary>
        private void Text_SelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            selectedText = textBox.SelectedText;
            selectionStart = text.SelectionStart;
        }
        //插入停顿
        private void InsertPause(object sender, RoutedEventArgs e)
        {
            InsertPausePopup.IsOpen = true;
        }
        //插入停顿下的选择停顿时间
        private void SelectedPauseTime(object sender, RoutedEventArgs e)
        {
            // Inserts the popup item's string wrapped in brackets at the caret. A value containing
            // 秒 is later colored as a pause by Text_TextChanged.
            string dataContext = ((FrameworkElement)sender).DataContext as string;
            text.Text = text.Text.Insert(text.SelectionStart, "[" + dataContext + "]");
            InsertPausePopup.IsOpen = false;
            Text_TextChanged(null, null);
        }
        //儿化音
        private void RhoticAccent(object sender, RoutedEventArgs e)
        {
            // Only exactly one selected character is accepted; the selection is replaced by that
            // character followed by [儿].
            if (selectedText.Length == 1)
            {
                text.SelectedText = selectedText + "[儿]";
            }
            else
            {
                MessageBox.Show("请先指定内容，使用单字进行转化");
            }
        }
        //错误多音字
        private void PolyphonicWord(object sender, RoutedEventArgs e)
        {
            // Requires exactly one selected character. The reading popup opens only when
            // PinyinUtil returns more than one reading, so a null or single-reading result does
            // nothing.
            if (selectedText.Length == 1)
            {
                ArrayList pinYinArray = PinyinUtil.GetPinYinArray(selectedText);
                if (pinYinArray == null)
                {
                    return;
                }
                else
                {
                    if (pinYinArray.Count > 1)
                    {
                        PYItems.ItemsSource = pinYinArray;
                        //阴影距离 10
                        PinYinPopup.Height = 105 + pinYinArray.Count * 35;
                        // Both sizes grow by 35 per reading; two readings give a popup of 175 and
                        // a border of 165.
                        PinYinBorder.Height = 95 + pinYinArray.Count * 35;
                        PinYinText.Text = "‘" + selectedText + "’";
                        PinYinPopup.IsOpen = true;
                    }
                }
            }
            else
            {
                MessageBox.Show("请先指定内容，使用单字进行识别");
            }
        }
        private void SelectedPinyin(object sender, RoutedEventArgs e)
        {
            // Replaces the selection with [char=reading], the form that Text_TextChanged colors as
            // a polyphone because it contains an equals sign.
            Button button = sender as Button;
            if (button != null)
            {
                string buttonContent = button.Content.ToString();
                PinYinPopup.IsOpen = false;
                text.SelectedText = "[" + selectedText + "=" + buttonContent + "]";
            }
        }
        /// <summary>
        /// Plays only the selected text, as one frame. After the login, SVIP and device checks, the
        /// 300-character cap keeps the text within the size that SplitTextCore treats as a single
        /// frame. Synth(false) keeps this partial audio out of the full-audio cache that ShowSynth
        /// reuses.
        /// </summary>
        private async void AuditionSentence(object sender, RoutedEventArgs e)
        {
            if (selectedText.Length < 1)
            {
                System.Windows.MessageBox.Show("请先指定内容，进行试听", "");
                return;
            }
            if (!CheckLoginAndSVip())
                return;
            if (CheckAudioDevice() == false)
            {
                return;
            }
            if (selectedText.Length > 300)
            {
                System.Windows.MessageBox.Show("试听文本不可超过300字");
                return;
            }
            ChangePlayStatus("0");
            // One-frame model holding the filtered selection, with an empty background music URL,
            // so the audition plays voice only.
            splitData = new SplitDataModel(1, 1, 1, new string[] { FilterTextUtil.filterText(selectedText) }, new string[1], "", "", "");
            bool isSynthSuccess = await Synth(false);
            if (!isSynthSuccess)
            {
                Playing(null, null);
                return;
            }
            string readAloudSwitch_ = UserInfo.GetSettingString("ReadAloudSwitch");
            if (readAloudSwitch_ == "False")
                return;
            tbk.TextEffects.Clear();
            int start = selectionStart;
            string strOriginBig = tbk.Text;
            // Searching from selectionStart finds the selected occurrence itself rather than an
            // earlier duplicate of the same text.
            int startPostion = strOriginBig.IndexOf(selectedText, start);//每次开始查询的索引
            if (startPostion != -1)//如果等于-1那就说没找到了
            {
                //highlighting
                TextEffect tex = new TextEffect();
                string readAloudColor = UserInfo.GetSettingString("ReadAloudColor");
                if (readAloudColor != null && readAloudColor != "")
                {
                    tex.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(readAloudColor);
                }
                else
                {
                    tex.Foreground = System.Windows.Media.Brushes.Blue;
                }
                tex.PositionCount = selectedText.Length;//高亮显示字符个数
                tex.PositionStart = startPostion;//高亮显示位置
                tbk.TextEffects.Add(tex);
            }
            //播放试听
            NAudioPlayerUtil.Instance.Play(splitData.urlArray[0], true);
            ChangePlayStatus("1");
        }
        // 显示合成文案弹窗
        private void ShowCopywritingPopup(object sender, RoutedEventArgs e)
        {
            _mainWindow.ShowCopywriting();
        }
        private void ShowTemplatePopup(object sender, RoutedEventArgs e)
        {
            _mainWindow.ShowSampleTemplate();
        }
        /// <summary>
        /// Recounts the characters and clears the cached full-audio paths, so ShowSynth will
        /// synthesize again. It also redraws the bracket-tag colors whenever the pause or polyphone
        /// switch is on.
        /// </summary>
        public void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            if ("" == text.Text)
            {
                textCount.Text = "0";
            }
            else
            {
                textCount.Text = text.Text.Length.ToString();
            }
            intactRawUrl = string.Empty;
            aigcMp3Path = string.Empty;
            ///高亮
            string pauseSwitch_ = UserInfo.GetSettingString("PauseSwitch");
            string PolyphoneSwitch_ = UserInfo.GetSettingString("PolyphoneSwitch");
            if (pauseSwitch_ == "False" && PolyphoneSwitch_ == "False")
            {
                tbk.TextEffects.Clear();
            }
            else
            {
                tbk.TextEffects.Clear();
                string strOriginBig = tbk.Text;
                // Walks bracket pairs from left to right. For 好[0.5秒]的 the pair sits at 1 and 6,
                // so the effect starts at 1, covers 6 characters, and the search resumes at 7.
                for (int start = 0; start < strOriginBig.Length;)
                {
                    int startIndex = strOriginBig.IndexOf("[", start);
                    int endIndex = strOriginBig.IndexOf("]", startIndex + 1);
                    if (startIndex != -1 && endIndex != -1)
                    {
                        TextEffect tex = new TextEffect();
                        //[111=拜] 判断文本 提取
                        string cutText = strOriginBig.Substring(startIndex + 1, endIndex - startIndex - 1);
                        // An inner [ means the first bracket has no matching close. The scan
                        // restarts just after it so the inner pair is matched next; for example,
                        // [[a=b] resumes at index 1.
                        if (cutText.Contains("["))
                        {
                            start = startIndex + 1;
                        }
                        else
                        {
                            // Tags containing = get the polyphone color, purple by default; tags
                            // containing 秒 get the pause color, red by default. A tag with both
                            // ends up with the pause color because it is set last. A tag with
                            // neither still gets an effect, but with no foreground.
                            if (PolyphoneSwitch_ != "False" && cutText.Contains("="))
                            {
                                string polyphoneColor = UserInfo.GetSettingString("PolyphoneColor");
                                if (polyphoneColor != null && polyphoneColor != "")
                                {
                                    tex.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(polyphoneColor);
                                }
                                else
                                {
                                    tex.Foreground = System.Windows.Media.Brushes.Purple;
                                }
                            }
                            if (pauseSwitch_ != "False" && cutText.Contains("秒"))
                            {
                                string pauseColor = UserInfo.GetSettingString("PauseColor");
                                if (pauseColor != null && pauseColor != "")
                                {
                                    tex.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(pauseColor);
                                }
                                else
                                {
                                    tex.Foreground = System.Windows.Media.Brushes.Red;
                                }
                            }
                            // The effect spans both brackets, hence the +1.
                            tex.PositionCount = endIndex - startIndex + 1;
                            tex.PositionStart = startIndex;
                            tbk.TextEffects.Add(tex);
                            start = endIndex + 1;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        // 朗读高亮：index 为 0 时从头查找，否则从上一段高亮结束处查找当前播放的文本并着色，同时滚动到对应行
        private void Text_HighLighting(int index, string highLightingText)
        {
            // Returns without touching any highlight when read-aloud is switched off.
            string readAloudSwitch_ = UserInfo.GetSettingString("ReadAloudSwitch");
            if (readAloudSwitch_ == "False")
                return;
            tbk.TextEffects.Clear();
            if (index == 0)
            {
                start = 0;
            }
            string strOriginBig = tbk.Text;
            // If the sentence is not found from start, the highlight is still placed at start with
            // the sentence's length.
            int highlightStart = strOriginBig.IndexOf(highLightingText, start);
            if (highlightStart == -1) highlightStart = start;
            int sumOfLineCharCount = 0;
            try
            {
                for (int lineIndex = 0; lineIndex < text.LineCount; lineIndex++)
                {
                    int charCountOfLine = text.GetLineText(lineIndex).Length;
                    sumOfLineCharCount += charCountOfLine;
                    if (sumOfLineCharCount > start)
                    {
                        if (lineIndex >= 0 && lineIndex < text.LineCount)
                        {
                            double everyFontHeight = 30;
                            double position = everyFontHeight * lineIndex;
                            scrollViewer.ScrollToVerticalOffset(position);
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
            }
            if (highlightStart != -1)
            {
                TextEffect tex = new TextEffect();
                string readAloudColor = UserInfo.GetSettingString("ReadAloudColor");
                if (readAloudColor != null && readAloudColor != "")
                {
                    tex.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom(readAloudColor);
                }
                else
                {
                    tex.Foreground = System.Windows.Media.Brushes.Blue;
                }
                tex.PositionCount = highLightingText.Length;
                tex.PositionStart = highlightStart;
                tbk.TextEffects.Add(tex);
                // Moves start past this sentence, so the next call with a non-zero index searches
                // after it and repeated sentences are highlighted in order.
                start = highlightStart + highLightingText.Length;
            }
        }
        /// <summary>
        /// Re-runs the tag coloring after a resize; going through Text_TextChanged, this also
        /// clears the cached full-audio paths.
        /// </summary>
        private void text_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Text_TextChanged(sender, null);
        }
        private void CloseNotify(object sender, MouseButtonEventArgs e)
        {
            notify.Visibility = Visibility.Hidden;
        }
        private void ClearText(object sender, RoutedEventArgs e)
        {
            // The text is cleared only on Yes; the character count is reset here directly.
            MessageBoxResult result = System.Windows.MessageBox.Show("是否清空文本", "配音鱼", MessageBoxButton.YesNo);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    text.Text = "";
                    textCount.Text = "0";
                    break;
                case MessageBoxResult.No:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// "1" gives members a limit of 10000 characters. Any other status gives 500, matching the
        /// non-member cap in ShowSynth and CheckLoginAndSVip.
        /// </summary>
        public void ChangeTextMaxLength(string status)
        {
            //会员状态切换
            if ("1" == status)
            {
                text.MaxLength = 10000;
                textMaxLength.Text = "10000";
            }
            else
            {
                text.MaxLength = 500;
                textMaxLength.Text = "500";
            }
        }
        private void ShowBackground(object sender, RoutedEventArgs e)
        {
            // Closes both SVIP popups, reopens the music picker, stops the voice player and clears
            // the cached full audio, so the next synthesis picks up the new music.
            showSvipAnchorPopup.IsOpen = false;
            showSvipSavePopup.IsOpen = false;
            _mainWindow.CloseBackgroundMusic();
            _mainWindow.ShowBackgroundMusic();
            //停止试听
            NAudioPlayerUtil.Instance.Dispose();
            intactRawUrl = string.Empty;
            aigcMp3Path = string.Empty;
        }
        public void BackgroundMusic_Change(BackgroundMusicModel backgroundMusicModel_)
        {
            // Sets the chosen music; unlike ShowBackground, it leaves the cached full audio in
            // place.
            backgroundMusicName.Text = backgroundMusicModel_.name;
            backgroundMusicModel = backgroundMusicModel_;
        }
        // 合成
        private async void ShowSynth(object sender, RoutedEventArgs e)
        {
            // Full synthesis. The method saves the text setting and checks the input, login, VIP
            // for SVIP or emotion anchors, the 500-character non-member cap and the audio device,
            // then stops any preview. It reuses the cached full audio when intactRawUrl is set and
            // fullAudioKey matches. Otherwise it splits the text, synthesizes every frame in turn,
            // joins multiple frames through getIntactUrl, then sends TransferData and opens the
            // synthesis page.
            UserInfo.UpdateSettingString("text", text.Text);
            if ("" == text.Text.Trim())
            {
                System.Windows.MessageBox.Show("请输入配音内容");
                return;
            }
            if (UserInfo.GetSettingString("userid") == null
                || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return;
                }
            }
            // For emotion anchors the || short-circuits, so dubbingAnchorModel.issvip is read only
            // for regular anchors.
            if (isEmotionAnchor || "1" == dubbingAnchorModel.issvip)//如果是情感主播或会员主播 并且 当前用户不是会员 显示vip提示弹窗
            {
                if (UserInfo.GetSettingString("vipstatus") != "1")
                {
                    showSvipSavePopup.IsOpen = true;
                    return;
                }
            }
            if (text.Text.Trim().Length > 500 && UserInfo.GetSettingString("vipstatus") != "1")
            {
                // The text is cut to 500 characters before the prompt. OK restarts ShowSynth with
                // the cut text, and Cancel continues below with the cut text as well.
                text.Text = text.Text.Trim().Substring(0, 500);
                MessageBoxResult result = System.Windows.MessageBox.Show("非会员最多合成500字", "提示", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    ShowSynth(null, null);
                    return;
                }
            }
            if (CheckAudioDevice() == false)
                return;
            //停止试听
            Playing(null, null);
            // Any change of text, anchor, speed, degree, style or issrt since the last full
            // synthesis alters AudioKey and forces this slow path.
            if (string.IsNullOrEmpty(intactRawUrl) || fullAudioKey != AudioKey(text.Text))
            {
                _mainWindow.ShowLoadingSynth();
                //文本已修改重新合成
                splitData = await SplitText();
                if (splitData == null)
                {
                    _mainWindow.CloseLoadingSynth();
                    return;
                }
                //合成音频
                for (int i = 0; i < splitData.totalFrames; i++)
                {
                    bool isSynthSuccess = await Synth(true);
                    if (!isSynthSuccess)
                    {
                        Playing(null, null);
                        _mainWindow.CloseLoadingSynth();
                        return;
                    }
                    splitData.currentSynthFrame++;
                }
                //有几句文本
                if (1 == splitData.totalFrames)
                {
                    // A single frame needs no joining; its first URL is the full audio.
                    splitData.intactUrl = splitData.urlArray[0];
                }
                else
                {
                    //拼接音频
                    bool intactUrl = await getIntactUrl();
                    if (!intactUrl)
                    {
                        Playing(null, null);
                        _mainWindow.CloseLoadingSynth();
                        return;
                    }
                }
                _mainWindow.CloseLoadingSynth();
                string anchorId = !isEmotionAnchor ? dubbingAnchorModel.id : dubbingAnchorSampleModel.id;
                string nickname = !isEmotionAnchor ? dubbingAnchorModel.name : dubbingAnchorSampleModel.anchorName;
                int speed_ = Convert.ToInt32(speechSpeed.Value);
                // Regular anchors send their own name, while emotion anchors send anchorName
                // rather than the sample's name.
                TransferData transferData = new TransferData(anchorId, nickname, speed_.ToString(), text.Text, splitData.intactUrl, !isEmotionAnchor ? dubbingAnchorModel.issrt : dubbingAnchorSampleModel.issrt);
                transferData.ossMp3Url = splitData.ossMp3Url;
                Delegate_TransferData.Send = transferData;
            }
            else
            {
                //未修改直接跳转
                string anchorId = !isEmotionAnchor ? dubbingAnchorModel.id : dubbingAnchorSampleModel.id;
                string nickname = !isEmotionAnchor ? dubbingAnchorModel.name : dubbingAnchorSampleModel.anchorName;
                int speed_ = Convert.ToInt32(speechSpeed.Value);
                // On the reuse path, the cached aigcMp3Path and intactRawUrl take the place of
                // splitData's intactUrl and ossMp3Url.
                TransferData transferData = new TransferData(anchorId, nickname, speed_.ToString(), text.Text, aigcMp3Path, !isEmotionAnchor ? dubbingAnchorModel.issrt : dubbingAnchorSampleModel.issrt);
                transferData.ossMp3Url = intactRawUrl;
                Delegate_TransferData.Send = transferData;
            }
            _mainWindow.ShowSynth();
        }
        /// <summary>
        /// Asks the server to join all frames of splitData.taskId. currentFrame is the zero-based
        /// last index, so 3 frames send currentFrame 2 and totalFrame 3. The advance block is the
        /// same one that Synth sends. On success, the joined local path goes into intactUrl and the
        /// remote one into ossMp3Url.
        /// </summary>
        private async Task<bool> getIntactUrl()
        {
            JObject advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");
            JObject param = new JObject();
            param.Add("advance", advance);
            param.Add("currentFrame", splitData.totalFrames - 1);
            param.Add("totalFrame", splitData.totalFrames);
            param.Add("taskId", splitData.taskId);
            JObject result = await RequestApi.ConnectAudio(param);
            // Only a null result counts as a failure here.
            if (result == null)
            {
                MessageBox.Show("获取完整音频失败，请重试！");
                return false;
            }
            string intactUrl = result["aigcMp3Path"].ToString();
            splitData.intactUrl = intactUrl;

            string intactOssUrl = result["intactOssUrl"].ToString();
            splitData.ossMp3Url = intactOssUrl;
            return true;
        }

        //音頻設備檢測
        public bool CheckAudioDevice()
        {
            // 检查是否存在音频渲染设备
            using var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            // Counts active render endpoints through NAudio's Core Audio enumerator; the using
            // declaration disposes the enumerator when the method returns.
            var devices = enumerator.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);

            if (devices.Count > 0)
            {
                return true;
            }
            else
            {
                System.Windows.MessageBox.Show("系统暂无可用音频设备导致本次播放失败，建议检查耳机等设备是否接入、检查声卡驱动、重启客户端或重启电脑");
                return false;
            }
        }

        private async Task<SplitDataModel> SplitText()
        {
            // Returns a per-run copy of the split for the current text and voice, sharing one
            // SplitTextCore task among all calls with the same AudioKey.
            string key = AudioKey(text.Text);
            if (!splitCache.TryGetValue(key, out var request))
            {
                request = SplitTextCore();
                splitCache[key] = request;
            }
            SplitDataModel cached;
            try
            {
                cached = await request;
            }
            catch
            {
                splitCache.Remove(key);
                throw;
            }
            // A null result is removed from the cache. Otherwise the copy gets a fresh urlArray
            // sized to totalFrames and shares the cached textArray. It takes the background music
            // URL from the current selection, because music is not part of the key. It also
            // carries the key in audioCacheKey, so Synth refuses it once the text or voice
            // changes.
            if (cached == null)
            {
                // 拆分失败/为空不缓存，允许下次重试
                splitCache.Remove(key);
                return null;
            }
            // 返回副本，调用方后续会改写 urlArray / currentSynthFrame，不能污染缓存里的共享对象
            return new SplitDataModel(1, 1, cached.totalFrames, cached.textArray,
                new string[cached.totalFrames], cached.taskId, backgroundMusicModel == null ? "" : backgroundMusicModel.url, "")
            {
                audioCacheKey = key,
            };
        }

        private async Task<SplitDataModel> SplitTextCore()
        {
            // Texts of 300 characters or fewer become one local frame with an empty taskId and no
            // server call. Longer texts are split by the server, which returns the frame count,
            // the sentence list in serverUri, and a taskId used by every later Synth and
            // ConnectAudio request.
            string dubbingText = text.Text;
            if (dubbingText.Length <= 300)
                return new SplitDataModel(1, 1, 1, new string[] { dubbingText }, new string[1], "", backgroundMusicModel == null ? "" : backgroundMusicModel.url, "");

            //拆分文本
            JObject param = new JObject();
            param.Add("text", dubbingText);
            JObject splitText = await NewRequestApi.splitText(param);
            if (splitText == null)
            {
                return null;
            }
            int totalFrames = (int)splitText["totalFrames"];
            // OfType<string> drops null entries from the server's list.
            string[] textArray = (splitText["serverUri"].Select(j => (string)j)).OfType<string>().ToArray();
            string[] urlArray = new string[totalFrames];
            string taskId = splitText["taskId"].ToString();
            return new SplitDataModel(1, 1, totalFrames, textArray, urlArray, taskId, backgroundMusicModel == null ? "" : backgroundMusicModel.url, "");
        }
        private async void PrePlay(object sender, RoutedEventArgs e)
        {
            // Preview playback. Trailing CR and LF are trimmed before the checks. The first frame
            // is then split, synthesized, played and highlighted. Background music starts after 2
            // seconds, and only if the voice is still playing. With several frames, the second
            // frame is synthesized while the first plays, and PlayStopped keeps that one-frame
            // lead.
            UserInfo.UpdateSettingString("text", text.Text);
            //去除换行符
            text.Text = text.Text.TrimEnd("\r\n".ToCharArray());
            if ("" == text.Text.Trim())
            {
                System.Windows.MessageBox.Show("请输入配音内容");
                return;
            }
            if (!CheckLoginAndSVip())
                return;
            if (CheckAudioDevice() == false)
            {
                return;
            }
            ChangePlayStatus("0");
            splitData = await SplitText();
            if (splitData == null)//文本拆分失败 
            {
                ChangePlayStatus("-1");
                return;
            }
            bool isSynthSuccess = await Synth(true);
            if (!isSynthSuccess)
            {
                Playing(null, null);
                return;
            }
            //播放第一句
            NAudioPlayerUtil.Instance.Play(splitData.urlArray[0], true);
            Text_HighLighting(0, splitData.textArray[0]);
            if (splitData.bgmUrl != null && "" != splitData.bgmUrl)
            {
                //等2秒再放背景音乐
                await Task.Delay(2000);
                if (NAudioPlayerUtil.Instance.IsPlaying)
                    NAudioBgmPlayerUtil.Instance.Play(splitData.bgmUrl);
            }
            ChangePlayStatus("1");
            //播放一句的同时异步合成下一句
            if (splitData.totalFrames != 1)
            {
                // The value 2 points Synth at the second sentence, index 1.
                splitData.currentSynthFrame = 2;
                bool isSynthSuccess_ = await Synth(true);
                if (!isSynthSuccess_)
                {
                    Playing(null, null);
                    return;
                }
            }
        }
        private void Playing(object sender, RoutedEventArgs e)
        {
            // Stop handler: disposes both players and returns the buttons to the idle state.
            NAudioPlayerUtil.Instance.Dispose();
            NAudioBgmPlayerUtil.Instance.Dispose();
            ChangePlayStatus("-1");
        }
        private async void PlayStopped()
        {
            // Runs when a sentence ends. A single frame only stops the music. Otherwise it
            // advances currentPlayFrame and plays urlArray[currentPlayFrame - 1], then, if frames
            // remain, bumps currentSynthFrame and synthesizes that frame. With 3 frames and the
            // play counter at 1, the end of sentence 1 plays sentence 2 and requests sentence 3,
            // and the end of sentence 3 stops the music.
            ChangePlayStatus("-1");
            if (splitData.totalFrames == 1)
            {
                NAudioBgmPlayerUtil.Instance.Dispose();
                return;
            }
            if (splitData.currentPlayFrame < splitData.totalFrames)
            {
                ChangePlayStatus("0");
                splitData.currentPlayFrame += 1;
                //播放下一句
                NAudioPlayerUtil.Instance.Play(splitData.urlArray[splitData.currentPlayFrame - 1], true);
                // Index 1 makes Text_HighLighting continue from the end of the previous sentence
                // instead of from the top.
                Text_HighLighting(1, splitData.textArray[splitData.currentPlayFrame - 1]);
                ChangePlayStatus("1");
            }
            else
            {
                NAudioBgmPlayerUtil.Instance.Dispose();
            }
            if (splitData.currentPlayFrame < splitData.totalFrames)
            {
                splitData.currentSynthFrame += 1;
                bool isSynthSuccess = await Synth(true);
                if (!isSynthSuccess)
                {
                    Playing(null, null);
                    return;
                }
            }
        }
        /// <summary>
        /// Synthesizes index currentSynthFrame - 1 of the captured split. A split whose
        /// audioCacheKey no longer matches is refused before any request is made. Frame 0 stores
        /// the local aigcMp3Path, while later frames store the remote currentMp3Url. With
        /// cacheFullAudio set, the last frame also records aigcMp3Path, intactRawUrl and
        /// fullAudioKey for ShowSynth to reuse.
        /// </summary>
        private async Task<bool> Synth(bool cacheFullAudio = true)
        {
            // 快照本次合成对应的对象：请求返回后校验文本/参数与 splitData 是否已变化，
            // 避免把音频写进已过期的数据
            SplitDataModel splitData_current = splitData;
            int audio_frame = splitData_current.currentSynthFrame - 1;
            string audioKey = AudioKey(text.Text);
            if (splitData_current.audioCacheKey != null && splitData_current.audioCacheKey != audioKey)
                return false;
            JObject advance = new JObject();
            advance.Add("afterTextTime", "");
            advance.Add("beforeTextTime", "");
            advance.Add("loopTime", "-1");
            advance.Add("musicEndTime", -1);
            advance.Add("musicStartTime", 0);
            advance.Add("musicVolumeRatio", "1");
            advance.Add("textInterval", "1");
            advance.Add("textVolumeRatio", "1");
            JObject param = new JObject();
            param.Add("advance", advance);
            // The anchor id and isSrt use the same choices as AudioKey, so the key describes this
            // request.
            param.Add("anchor", isEmotionAnchor ? dubbingAnchorSampleModel.id : (dubbingAnchorModel == null ? "tx_101018" : dubbingAnchorModel.id));
            param.Add("anchorVolume", 100);
            param.Add("speed", Convert.ToInt32(speechSpeed.Value));
            param.Add("bgMusic", "");
            param.Add("gender", "");
            param.Add("isEmotion", !isEmotionAnchor ? 0 : 1);
            param.Add("degree", !isEmotionAnchor ? "" : dubbingAnchorSampleModel.degree);
            param.Add("style", !isEmotionAnchor ? "" : dubbingAnchorSampleModel.style);
            param.Add("isSrt", isEmotionAnchor ? dubbingAnchorSampleModel.issrt : (dubbingAnchorModel == null ? "1" : dubbingAnchorModel.issrt));
            param.Add("currentFrame", audio_frame);
            param.Add("totalFrame", splitData_current.totalFrames);
            // Sentences are filtered before they are sent, while highlighting searches for the
            // unfiltered sentence.
            param.Add("text", FilterTextUtil.filterText(splitData_current.textArray[audio_frame]));
            param.Add("taskId", splitData_current.taskId);
            JObject result = await CachedSynth(param);
            // 网络请求期间文本/音色/速度 或 splitData 有变化 -> 这次请求对应的句子已过期，丢弃并交给调用方判定
            if (audioKey != AudioKey(text.Text) || splitData != splitData_current)
                return false;
            // A null result fails without a message; a non-200 code shows the server's message.
            if (result == null)
            {
                return false;
            }
            else if (result.ContainsKey("code") && "200" != result["code"].ToString())
            {
                System.Windows.MessageBox.Show(result["message"].ToString());
                return false;
            }
            else
            {
                string aigcMp3Path = result["aigcMp3Path"].ToString();
                string ossMp3Url = result["currentMp3Url"].ToString();
                if (audio_frame == 0)
                {
                    splitData_current.urlArray[audio_frame] = aigcMp3Path;
                }
                else
                {
                    splitData_current.urlArray[audio_frame] = ossMp3Url;
                }
                if (cacheFullAudio && audio_frame == splitData_current.textArray.Length - 1)
                {
                    this.aigcMp3Path = result["aigcMp3Path"].ToString();
                    intactRawUrl = result["intactRawUrl"].ToString();
                    fullAudioKey = audioKey;
                }
                splitData_current.ossMp3Url = ossMp3Url;
                return true;
            }
        }
        private void ChangePlayStatus(string status)
        {
            // "-1" shows the play button, "0" the loading indicator and "1" the playing indicator;
            // any other value changes nothing.
            if (status == "-1")
            {
                prePlay.Visibility = Visibility.Visible;
                playLoading.Visibility = Visibility.Hidden;
                playing.Visibility = Visibility.Hidden;
            }
            if (status == "0")
            {
                prePlay.Visibility = Visibility.Hidden;
                playLoading.Visibility = Visibility.Visible;
                playing.Visibility = Visibility.Hidden;
            }
            if (status == "1")
            {
                prePlay.Visibility = Visibility.Hidden;
                playLoading.Visibility = Visibility.Hidden;
                playing.Visibility = Visibility.Visible;
            }
        }

        //登录 和 会员 检查
        private bool CheckLoginAndVip()
        {
            // When no user id is stored, this tries a guest login and opens the login popup if
            // that fails. It then requires vipstatus "1" and opens the VIP popup otherwise.
            if (UserInfo.GetSettingString("userid") == null
               || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return false;
                }
            }
            if (UserInfo.GetSettingString("vipstatus") != "1")
            {
                _mainWindow.ShowVipPopup(null, null);
                return false;
            }
            return true;
        }
        //登录 和 会员 检查
        private bool CheckLoginAndSVip()
        {
            // Performs the same login step, then opens the SVIP popup for emotion anchors or SVIP
            // regular anchors when the user is not a member. Over 500 characters, a non-member's
            // text is cut to 500; OK restarts through PrePlay and returns false, and Cancel
            // returns true with the cut text. OK restarts through PrePlay whichever handler called
            // this check.
            if (UserInfo.GetSettingString("userid") == null
               || "" == UserInfo.GetSettingString("userid"))
            {
                if (!GuestLogin.EnsureLoggedInSync())
                {
                    _mainWindow.ShowLoginPopup(null, null);
                    return false;
                }
            }
            if (isEmotionAnchor && UserInfo.GetSettingString("vipstatus") != "1")
            {
                showSvipAnchorPopup.IsOpen = true;
                return false;
            }
            else if ("1" == dubbingAnchorModel.issvip && UserInfo.GetSettingString("vipstatus") != "1")
            {
                showSvipAnchorPopup.IsOpen = true;
                return false;
            }
            if (text.Text.Trim().Length > 500 && UserInfo.GetSettingString("vipstatus") != "1")
            {
                text.Text = text.Text.Trim().Substring(0, 500);
                MessageBoxResult result = System.Windows.MessageBox.Show("非会员最多试听500字", "提示", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    PrePlay(null, null);
                    return false;
                }
            }
            return true;
        }
        private async void AuditionButton(object sender, RoutedEventArgs e)
        {
            // Plays a short sample from the SVIP popup. The filtered text is cut to its first 50
            // characters, written back into the text box, and played as one frame with the
            // background music starting at once.
            showSvipAnchorPopup.IsOpen = false;
            if (CheckAudioDevice() == false) return;
            string auditionText = "";
            string filteredText = FilterTextUtil.filterText(text.Text);
            if (filteredText.Length > 50)
            {
                auditionText = filteredText.Substring(0, 50);
            }
            else
            {
                auditionText = filteredText;
            }
            text.Text = auditionText;
            ChangePlayStatus("0");
            splitData = new SplitDataModel(1, 1, 1, new string[] { auditionText }, new string[1], "", backgroundMusicModel == null ? "" : backgroundMusicModel.url, "");

            bool isSynthSuccess = await Synth(true);
            if (!isSynthSuccess)
            {
                Playing(null, null);
                return;
            }
            //播放试听
            NAudioPlayerUtil.Instance.Play(splitData.urlArray[0], true);
            Text_HighLighting(0, splitData.textArray[0]);
            if (splitData.bgmUrl != null && "" != splitData.bgmUrl)
            {
                NAudioBgmPlayerUtil.Instance.Play(splitData.bgmUrl);
            }
            ChangePlayStatus("1");
        }
        private void ShowSvipPopup(object sender, RoutedEventArgs e)
        {
            // Closes both SVIP popups before asking the main window to show its SVIP popup.
            showSvipAnchorPopup.IsOpen = false;
            showSvipSavePopup.IsOpen = false;
            _mainWindow.ShowVipPopup_Svip();
        }
        private void ShowAnchor(object sender, RoutedEventArgs e)
        {
            // Closes the popups and clears the cache like ShowBackground, but opens the anchor
            // picker instead.
            showSvipAnchorPopup.IsOpen = false;
            showSvipSavePopup.IsOpen = false;
            _mainWindow.ShowDubbingAnchor();
            //停止试听
            NAudioPlayerUtil.Instance.Dispose();
            intactRawUrl = string.Empty;
            aigcMp3Path = string.Empty;
        }
        private void SpeedSlideChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Any slider movement drops the cached full audio; AudioKey would differ as well once
            // the rounded speed changes.
            intactRawUrl = string.Empty;
            aigcMp3Path = string.Empty;
        }
    }
}
