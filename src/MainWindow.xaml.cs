/*
 * Hosts the application's main window. It builds the page views and a set of overlay popups,
 * switches the right-hand frame between pages when a menu item is checked, and exposes show/close
 * pairs that other screens reach through the static Instance. The constructor starts an
 * asynchronous startup check that writes a remote gray-control response into settings and may
 * offer an update. The adorner layer itself and most overlays are created only in the Loaded
 * handler. Each popup is an OverlayAdorner wrapping a control over root: adding it to the layer
 * shows it and removing it hides it. Login state lives in Utils.UserInfo settings, and
 * ChangeLoginStatus reads it back to update the header and workspace limits, while a guest-binding
 * flag blocks other popups until binding completes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;

namespace soldavik
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //主界面控件存入mainWindow中 在需要用的地方调用
        private Views.WorkSpace workSpace;
        private Views.DialogueDubbing dialogueDubbing;
        private Views.DubbingAnchor dubbingAnchor;
        private Views.SampleTemplate sampleTemplate;
        private Views.Works works;
        private UserComponent.UserInfoView userInfoView;
        private UserComponent.CutAudio cutAudio;
        private UserComponent.VipView vipView;
        /// <summary>
        /// Internal rather than private, so other code in the assembly can reach the login view
        /// directly; created in MainWindow_Loaded like the other views.
        /// </summary>
        internal UserComponent.LoginView loginView;
        private UserComponent.PayRQCodePopup payRQCodePopup;
        private UserComponent.PolyphonicWord_All polyphonicWord_All;
        private UserComponent.Copywriting copywriting;
        private UserComponent.ToolsComponent.Loading loading;

        /// <summary>
        /// Null until MainWindow_Loaded fetches it for root; the methods that check it for null
        /// return early before then, and the others expect it to be set.
        /// </summary>
        private System.Windows.Documents.AdornerLayer adornerLayer;//装饰器工具
        private Models.OverlayAdorner adornerLogin;//登录框
        private Models.OverlayAdorner adornerVip;//Vip订阅
        private Models.OverlayAdorner adornerLoadingLogin;
        private Models.OverlayAdorner adornerLoadingSynth;
        private Models.OverlayAdorner adornerLoadingMP4;
        private Models.OverlayAdorner adornerLoadingUpload;
        private Models.OverlayAdorner adornerLoadingSave;
        private Models.OverlayAdorner adornerSynth;//合成成功弹出框
        private Models.OverlayAdorner adornerUserInfo;//个人信息框
        private Models.OverlayAdorner adornerUpdateMandatory;//强制更新框
        private Models.OverlayAdorner adornerLoading; //loading框
        private Models.OverlayAdorner adornerDubbingAnchor; //配音主播成功弹框
        private Models.OverlayAdorner adornerBackgroundMusic; //背景音乐弹框
        private Models.OverlayAdorner adornerCopywriting;//文案
        private Models.OverlayAdorner adornerSampleTemplate;//样本
        private Models.OverlayAdorner adornerRights;//权益
        private Models.OverlayAdorner adornerReport;//举报
        private Models.OverlayAdorner adornerPayRQCode;//支付二维码
        private Models.OverlayAdorner adornerSet;//设置浮框
        private Models.OverlayAdorner adornerPolyphonicWord_All;//多音字筛选总浮框
        private UserComponent.VipRightView vipRight;
        private Models.OverlayAdorner adornerVipRight;//购买vip权益框
        private UserComponent.Equity equity;
        private Models.OverlayAdorner adornerEquity;//权益弹框

        private Views.RemoveHead removeHead;
        private Models.OverlayAdorner adornerRemoveHead;//去字幕弹框

        /// <summary>
        /// Set while a guest account must be bound. While it is true, ShowLoginPopup and the VIP
        /// and recharge popups return without showing anything, and CloseLogin refuses to close the
        /// bind dialog. It is cleared by CompleteGuestBinding and by LoginOut.
        /// </summary>
        private bool guestBindingRequired;
        /// <summary>
        /// Guards CloseVip so that only one membership-rights refresh is awaited at a time.
        /// </summary>
        private bool closingVip;

        /// <summary>
        /// Set in the constructor so other views can call this window's show/close methods; it
        /// holds the most recently constructed MainWindow.
        /// </summary>
        public static MainWindow Instance { get; private set; }
        /// <summary>
        /// Number of the last menu picked in checkedMenu, kept as a string such as "1" or "17";
        /// ChangeLoginStatus checks it for "13" to rebuild the copywriting page.
        /// </summary>
        public static string MenuNo="0";//当前菜单
        public MainWindow()
        {
            // InitializeComponent must run first so that named elements such as root, frame and
            // the menu buttons exist before anything below touches them.
            InitializeComponent();

            //用于其他界面调用MainWindow的方法的时候
            Instance = this;

            //控件赋值
            GetControl();

            //创建本地数据库
            Utils.SqliteHelperUtil.Instance.initDb();

            //绑定公共视图模型
            this.DataContext=new Common.CommonViewModel();


            // The views, the adorner layer and most overlays are built in MainWindow_Loaded.
            // GetControl is async void, so it runs only up to its first await before the
            // constructor continues, and the rest resumes after the gray-control response, which
            // can arrive before or after Loaded.
            Loaded += MainWindow_Loaded;


            //在界面加载完的时候把adorner添加模板弹出
            adornerDubbingAnchor = new Models.OverlayAdorner(root, new Views.DubbingAnchor());
            // These overlays wrap fresh instances created here; the control inside
            // adornerSampleTemplate is a separate instance from the sampleTemplate field assigned
            // in Loaded.
            adornerBackgroundMusic= new Models.OverlayAdorner(root, new Views.BackgroundMusic());
            adornerSampleTemplate = new Models.OverlayAdorner(root, new Views.SampleTemplate());

            //权益
            adornerRights = new Models.OverlayAdorner(root, new UserComponent.RightsPopup());
         
        }

        //控件初始化放到界面加载完
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            //工作台
            workSpace = new Views.WorkSpace();
            // Restores the draft text that Window_KeyDown saves under the "text" setting on
            // Ctrl+S.
            workSpace.text.Text = Utils.UserInfo.GetSettingString("text");

            //智能配音
            dialogueDubbing = new Views.DialogueDubbing();

            //样本
            sampleTemplate = new Views.SampleTemplate();

            //作品输出
            works = new Views.Works();

            //头像菜单
            userInfoView = new UserComponent.UserInfoView();

            //音频截取框
            cutAudio = new UserComponent.CutAudio();

            //会员提醒框
            vipView = new UserComponent.VipView();

            //登录框
            loginView = new UserComponent.LoginView();

            //支付二维码
            payRQCodePopup = new UserComponent.PayRQCodePopup();

            //多音字
            polyphonicWord_All = new UserComponent.PolyphonicWord_All();

            //文案
            copywriting = new UserComponent.Copywriting();

            //Loading
            loading = new UserComponent.ToolsComponent.Loading();

            //获取装饰器工具
            adornerLayer = AdornerLayer.GetAdornerLayer(root);

            //--查看支付二维码
            adornerPayRQCode=new Models.OverlayAdorner(root, payRQCodePopup);


            //将登录界面数据赋值给了adorner
            adornerLogin = new Models.OverlayAdorner(root, loginView);


            //购买会员
            adornerVip= new Models.OverlayAdorner(root,vipView);

            //Loading
            adornerLoadingLogin = new Models.OverlayAdorner(root, new UserComponent.LoadingLogin());
            // Each loading overlay wraps its own control and has its own Show/Close pair below, so
            // different operations can show different loading messages.
            adornerLoadingSynth = new Models.OverlayAdorner(root, new UserComponent.LoadingSynth());
            adornerLoadingMP4 = new Models.OverlayAdorner(root, new UserComponent.LoadingMP4());
            adornerLoadingUpload = new Models.OverlayAdorner(root, new UserComponent.LoadingUpload());
            adornerLoadingSave = new Models.OverlayAdorner(root, new UserComponent.LoadingSave());

            //合成界面

            adornerSynth = new Models.OverlayAdorner(root, new UserComponent.Synth());

            //个人中心

            adornerUserInfo = new Models.OverlayAdorner(root, userInfoView);

            //强制更新
            adornerUpdateMandatory = new Models.OverlayAdorner(root,new UserComponent.Update_Mandatory());

            //loading 
            adornerLoading = new Models.OverlayAdorner(root, loading);

            //举报投诉
            adornerReport = new Models.OverlayAdorner(root, new UserComponent.ReportPopup());

            //设置浮框
            adornerSet = new Models.OverlayAdorner(root,new UserComponent.SetView());

            //多音字
            adornerPolyphonicWord_All = new Models.OverlayAdorner(root, polyphonicWord_All);

            //文案
            adornerCopywriting = new Models.OverlayAdorner(root,copywriting);

            //vip权益框
            vipRight=new UserComponent.VipRightView();
            adornerVipRight=new Models.OverlayAdorner(root,vipRight);

            //权益弹框
            equity=new UserComponent.Equity();
            adornerEquity=new Models.OverlayAdorner(root,equity);

            //去字幕
            removeHead=new Views.RemoveHead();
            // ShowRemoveHead fills removeHead with a works model before adding this overlay. The
            // default page and the login-state refresh below run only after all overlays exist,
            // because ChangeLoginStatus uses workSpace and copywriting.
            adornerRemoveHead=new Models.OverlayAdorner(root, removeHead);

            //默认打开右侧工作
            checkedMenu_1();

            //刷新个人中心信息
            ChangeLoginStatus();

            //启动时自动匿名登录
            Utils.GuestLogin.VisitorLoginIfNeeded();
        }
    
        /// <summary>
        /// Runs startup checks. It first deletes a leftover belvano.old file in the working
        /// directory, then asks the gray-control API for flags and applies them. The response's
        /// status must be "0" for the tracking keys, the anchor-detail version and the update check
        /// to be used, while isShowWechatPay is applied independently of status.
        /// </summary>
        private async void GetControl()
        {
            //清理旧覆盖安装残留的"belvano.old"文件 - 每次启动顺手清理
            string dir = System.IO.Directory.GetCurrentDirectory();
            // Uses the current working directory, which is not necessarily the executable's
            // folder.
            string filePath = System.IO.Path.Combine(dir, "belvano.old");
            if (System.IO.File.Exists(filePath))
            {
                // A failed delete is only logged so that startup continues; the check runs again
                // on every launch.
                try { System.IO.File.Delete(filePath); } catch (Exception) { Utils.Log.log("删除" + filePath + "失败!"); }
            }
            // GrayControl may be null, and each block below tests for that before reading fields.
            Newtonsoft.Json.Linq.JObject GrayControl = await Api.RequestApi.GrayControl(null);

            if (GrayControl?["isShowWechatPay"] != null)
            {
                string showWechatPay = GrayControl["isShowWechatPay"].ToString().Trim();
                // Values other than "0" or "1" are ignored, which leaves the stored setting
                // unchanged. vipView is created in Loaded, so the ?. skips the refresh if the
                // response arrives first.
                if (showWechatPay == "0" || showWechatPay == "1")
                {
                    Utils.UserInfo.UpdateSettingString("isShowWechatPay", showWechatPay);                     
                    vipView?.RefreshWechatPayVisibility();
                }
            }

            if (GrayControl != null && GrayControl["status"] != null && GrayControl["status"].ToString().Equals("0"))
            {

                string TxRecordKey = GrayControl["TxRecordKey"].ToString();

                string TxRecordID = GrayControl["TxRecordID"].ToString();

                // The tracking key and id are kept on Common.APP for use by other code, and the
                // anchor-detail version is persisted as LineAnchorDetailVersion.
                Common.APP.TxRecordKey= TxRecordKey;

                Common.APP.TxRecordID= TxRecordID;

                string LineAnchorDetailVersion = GrayControl["AnchorDetailVersion"].ToString();

                Utils.UserInfo.UpdateSettingString("LineAnchorDetailVersion", LineAnchorDetailVersion);
            }
            if (GrayControl != null && GrayControl["status"] != null && GrayControl["status"].ToString().Equals("0"))
            {
                //判断版本更新
                string newversioncode = GrayControl["newversioncode"].ToString();

                // newversioncode is read as "version|flag". For example, "2.3.1|1" gives version
                // "2.3.1" and mandatory "1". System.Version compares the values component by
                // component, so 2.10.0 counts as newer than 2.9.0, where a string comparison would
                // not.
                string version = newversioncode.Split('|')[0];

                string mandatory = (newversioncode.Split('|')[1]);

                Version newVersion = new Version(version);

                Version currentVersion = new Version(Common.APP.CurrentVersion);

                if (currentVersion < newVersion)
                {
                    ShowUpdate(version, mandatory);
                }

                // The raw newversioncode string is saved whether or not an update was offered.
                Utils.UserInfo.UpdateSettingString("newversioncode", newversioncode);
            }

        }
        //当点击菜单的时候调用rightContent将页面切换
        private void checkedMenu(object sender, RoutedEventArgs e)
        {
            //导航到其他界面 关闭播放列表 背景音乐列表  配音鱼列表
            Utils.NAudioPlayerUtil.Instance.Dispose();
            Utils.NAudioBgmPlayerUtil.Instance.Dispose();
            // All three players are disposed, and works.GoBack and cutAudio.Playing are invoked
            // with null arguments, on every menu change, whichever menu was picked.
            Utils.AudioPlayer.Instance.Dispose();

            //作品
            works.GoBack(null,null);

            //截取
            cutAudio.Playing(null, null);


            //判断菜单并制换右侧内容
            string tag = (sender as FrameworkElement).DataContext as string;
            // The sender's DataContext is an image path, and the menu number is taken from the
            // last two characters before ".png". For example, "menu-3.png" becomes "menu-3|",
            // splits to "menu-3", yields "-3", and the leading dash is dropped to give "3";
            // "menu17.png" yields "17". A number above 99 would be cut to its last two digits.
            string menuTag = tag.Replace(".png", "|").Split('|')[0];
            string menu = menuTag.Substring(menuTag.Length - 2, 2);
            if ("-" == menu.Substring(0, 1))
            {
                menu = menu.Substring(1, 1);
            }

            // MenuNo is recorded even for menus that do not navigate.
            MenuNo = menu;

            // Cases 3, 8 and 16 only record MenuNo and leave the frame as it is. Menus 1, 2, 4 and
            // 17 reuse the instances built in Loaded, and every other case navigates to a newly
            // created page on each click, so that page starts with fresh state.
            switch (menu)
            {
                //工作台
                case "1":
                    frame.NavigationService.Navigate(workSpace);
                    break;
                //智能配音
                case "2":
                    // InitData runs on every visit, before navigating.
                    dialogueDubbing.InitData();
                    frame.NavigationService.Navigate(dialogueDubbing);
                    break;
                //样本合成
                case "3":
                    break;
                //音频截取
                case "4":
                    frame.NavigationService.Navigate(cutAudio);
                    break;
                //音频拼接
                case "5":
                    frame.NavigationService.Navigate(new UserComponent.Splicing());
                    break;
                //提取口播
                case "6":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Extract());
                    break;
                //音频音量
                case "7":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Volume());
                    break;
                //批量去字幕
                case "8":

                    break;
                //逐字稿
                case "9":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Format());
                    break;
                //背景音乐
                case "10":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.AddBgm());
                    break;
                //提取音频
                case "11":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.ExtractAudio());
                    break;
                //音频修剪
                case "12":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Shorten());
                    break;
                //文案
                case "13":
                    UserComponent.Copywriting copywriting = new UserComponent.Copywriting();
                    // This local instance is separate from the copywriting field used by the
                    // overlay; only this page variant has copywritingTop collapsed.
                    copywriting.copywritingTop.Visibility = Visibility.Collapsed;
                    frame.NavigationService.Navigate(copywriting);
                    break;
                //批量MD5
                case "14":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Md5());
                    break;
                // 视频除字印
                case "15":
                    frame.NavigationService.Navigate(new UserComponent.ToolsComponent.Watermarkc());
                    break;
                // 公众号文章批量朗读
                case "16":
                    break;
                // 作品
                case "17":
                    frame.NavigationService.Navigate(works);
                    // SelecteWorks is called after navigating, on each visit.
                    works.SelecteWorks();
                    break;

            }
        }
        //简化调用
        public void checkedMenu_1()
        {
            // Checks the first menu button and navigates directly; MenuNo is not updated here.
            Menu1.IsChecked = true;
            frame.NavigationService.Navigate(workSpace);
        }
        public void checkedMenu_17()
        {
            // Matches picking menu 17, but also forces the works list view visible and the edit
            // view collapsed.
            Menu17.IsChecked = true;
            frame.NavigationService.Navigate(works);
            works.SelecteWorks();
            works.showEditWorks.Visibility = Visibility.Collapsed;
            works.showWorks.Visibility = Visibility.Visible;
        }

        //显示登录界面----将登录界面显示出来
        public void ShowLoginPopup(object sender, RoutedEventArgs e)
        {
            // Does nothing before Loaded or while guest binding is pending. Otherwise it resets
            // the dialog to normal login mode and clears its fields; removing the overlay before
            // adding it keeps it from being in the layer twice.
            if (adornerLayer == null) return;
            if (guestBindingRequired) return;
            guestBindingRequired = false;
            loginView.SetGuestBindingMode(false);
            loginView.ClearText();
            //先将adorner移除父对象
                if (adornerLogin != null)
                {
                    adornerLayer.Remove(adornerLogin);
                }
                adornerLayer.Add(adornerLogin);
        }

        public void ShowBindPopup()
        {
            // Sets the pending flag and switches loginView to binding mode even if the overlay is
            // already open. Only when the overlay has no parent, meaning it is not in the layer
            // yet, are the fields cleared and the overlay added, so repeated calls leave a single
            // copy.
            if (adornerLayer == null || loginView == null) return;
            guestBindingRequired = true;
            loginView.SetGuestBindingMode(true);
            if (adornerLogin.Parent == null)
            {
                loginView.ClearText();
                adornerLayer.Add(adornerLogin);
            }
        }

        public void RequireGuestBinding()
        {
            if (adornerLayer == null || loginView == null) return;
            // Closes the VIP and user-info overlays first, so the bind dialog is the one left open
            // among these.
            adornerLayer.Remove(adornerVip);
            adornerLayer.Remove(adornerUserInfo);
            ShowBindPopup();
        }
        public void CloseLogin()//将登陆界面关闭
        {
            // Refuses to close while a required binding is in progress; otherwise it removes the
            // overlay and stops the login view's timer.
            if (loginView.IsGuestBinding && guestBindingRequired) return;
            adornerLayer.Remove(adornerLogin);
            loginView.Timer_Stop();
        }

        public void CompleteGuestBinding()
        {
            // Proceeds only when the isGuest setting is "0". The flag is cleared before
            // CloseLogin, which would otherwise return early, and binding mode is switched off
            // after the dialog has closed.
            if (Utils.UserInfo.GetSettingString("isGuest") != "0") return;
            userInfoView?.RefreshBindingState();
            guestBindingRequired = false;
            CloseLogin();
            loginView.SetGuestBindingMode(false);
        }

        public void ShowVipPopup(object sender, MouseButtonEventArgs e)//显示Vip信息
        {
            // Blocked during guest binding. It closes the login overlay, removes and re-adds the
            // VIP overlay so that it is present once, and then calls vipView.ShowVip.
            if (guestBindingRequired) return;
            if (adornerLogin != null)
            {
                adornerLayer.Remove(adornerLogin);
            }
            //先将adorner移除父对象
            adornerLayer.Remove(adornerVip);
            adornerLayer.Add(adornerVip);
            vipView.ShowVip(null, null);

            //点击开通vip
            try
            {
                // Any exception from the ad-click report is caught and ignored, so opening the
                // popup is not affected by it.
                Utils.Advertisement.AdClickVip();
            }
            catch (Exception)
            {
              
            }
        }
        public void ShowVipPopup_Svip()
        {
            // Same overlay handling as ShowVipPopup, but without calling ShowVip or the ad report.
            if (guestBindingRequired) return;
            if (adornerLogin != null)
            {
                adornerLayer.Remove(adornerLogin);
            }
            //先将adorner移除父对象
            adornerLayer.Remove(adornerVip);
            adornerLayer.Add(adornerVip);
        }
        public void ShowOilPopup()//显示 充值中心
        {
            // Same overlay handling as ShowVipPopup, then calls vipView.ShowOil instead of
            // ShowVip.
            if (guestBindingRequired) return;
            if (adornerLogin != null)
            {
                adornerLayer.Remove(adornerLogin);
            }
            //先将adorner移除父对象
            adornerLayer.Remove(adornerVip);
            adornerLayer.Add(adornerVip);
            vipView.ShowOil(null, null);
        }

        public async void CloseVip()
        {
            // The overlay is removed on every call, but the membership-rights refresh is skipped
            // while an earlier one is still being awaited. The finally block clears the flag even
            // if the refresh throws, so a later close refreshes again.
            adornerLayer.Remove(adornerVip);
            if (closingVip) return;
            closingVip = true;
            try
            {
                await Utils.GuestLogin.RefreshMembershipRightsAsync();
            }
            finally
            {
                closingVip = false;
            }
        }
        //根据登录状态刷新详情
        public void ChangeLoginStatus()
        {
            //上面刷新一次
            userInfoView?.initUserInfo();
            //判断登录状态
            if (!string.IsNullOrEmpty(Utils.UserInfo.GetSettingString("userid")))
            {
                //登录成功显示头像
                loginBtnShow.Content = "Collapsed";
                // Content and Tag carry visibility names as strings: logged in sets Content to
                // Collapsed and Tag to Visible, and logged out sets the reverse.
                loginBtnShow.Tag = "Visible";
                userName.Content = Utils.UserInfo.GetSettingString("userid");

                // A vipstatus of "1" selects the higher text length limit ("1"), and any other
                // value selects the normal one ("0").
                if("1"== Utils.UserInfo.GetSettingString("vipstatus"))
                {
                
                    //更换为高级版
                    workSpace.ChangeTextMaxLength("1");
                
                }
                else
                {
                    //更换为普通版 
                    workSpace.ChangeTextMaxLength("0");
                }

                //置顶显示图像

                if ("1" == Utils.UserInfo.GetSettingString("vipstatus"))
                {
                    // VIP users see the VIP badge and the points display; everyone else has both
                    // collapsed.
                    vipSignImage.Visibility = Visibility.Visible;
                    vipSignImage.Source = new BitmapImage(new Uri("/Assets/Images/Vip/vipsign.png", UriKind.Relative));
                    myPoints.Visibility = Visibility.Visible;
                }
                else
                {
                    vipSignImage.Visibility = Visibility.Collapsed;
                    myPoints.Visibility= Visibility.Collapsed;
                }

                // copywriting.ChangeStatus runs on each logged-in refresh. When menu 13 is the
                // current page, a new copywriting page replaces it in the same way as in
                // checkedMenu.
                copywriting.ChangeStatus();
                //刷新文案
                if (MenuNo == "13")
                {
                    UserComponent.Copywriting copywriting = new UserComponent.Copywriting();
                    copywriting.copywritingTop.Visibility = Visibility.Collapsed;
                    frame.NavigationService.Navigate(copywriting);
                }

            }
            else
            {
                //修改为不是VIP
                loginBtnShow.Content = "Visible";
                loginBtnShow.Tag = "Collapsed";

                //更换为普通版 
                workSpace.ChangeTextMaxLength("0");
            }

            // Runs in both branches; vipView is null before Loaded, hence the ?.
            vipView?.RefreshPaymentAccount();
        }
        public void ShowLoadingLogin()//显示登录加载框------登录加载框赋值
        {
            // Returns quietly before Loaded. Several other Show/Close pairs, such as the synth and
            // MP4 ones below, have no such check and assume that Loaded has run.
            if (adornerLayer == null) return;

            adornerLayer.Add(adornerLoadingLogin);
        }

        public void CloseLoadingLogin()
        {
            if (adornerLayer == null) return;

            adornerLayer.Remove(adornerLoadingLogin);

        }

        public void ShowLoadingSynth()
        {

            // Adds the overlay without removing it first, so each Show call is meant to be paired
            // with its Close.
            adornerLayer.Add(adornerLoadingSynth);
        }

        public void CloseLoadingSynth()
        {
            adornerLayer.Remove(adornerLoadingSynth);

        }

        public void ShowLoadingMP4()
        {

            adornerLayer.Add(adornerLoadingMP4);
        }

        public void CloseLoadingMP4()
        {
            adornerLayer.Remove(adornerLoadingMP4);

        } 

        public void ShowRemoveHead(Models.WorksModel model)
        {
            // InitUI must receive the model before the overlay is shown.
            removeHead.InitUI(model);
            adornerLayer.Add(adornerRemoveHead);
        }

        public void CloseRemoveHead()
        {
            adornerLayer.Remove(adornerRemoveHead);
        }

        public void ShowLoadingUpload()
        {

            adornerLayer.Add(adornerLoadingUpload);
        }

        public void CloseLoadingUpload()
        {
            adornerLayer.Remove(adornerLoadingUpload);

        } 
        
        public void ShowLoadingSave()
        {

            adornerLayer.Add(adornerLoadingSave);
        }

        public void CloseLoadingSave()
        {
            adornerLayer.Remove(adornerLoadingSave);

        }

        //loading
        public void ShowLoading(string text="")//显示加载框------加载框赋值
        {
            // The text is set on the shared loading control before the overlay is added, so it
            // opens with the new message; the default is an empty string.
            if (adornerLayer == null) return;

            //设置显示内容
            loading.LoadingText(text);

            adornerLayer.Add(adornerLoading);

        }
        public void CloseLoading()//关闭加载框
        {
            if (adornerLayer == null) return;
            adornerLayer.Remove(adornerLoading);
        }

        public void ShowSynth()//显示合成界面
        {
            adornerLayer.Add(adornerSynth);
        }
        public void CloseSynth()//关闭合成界面
        {
            adornerLayer.Remove(adornerSynth);
        }
        public void ShowUserInfo(string menu = "")//个人信息界面
        {
            // initUserInfo runs before the overlay is added. The menu argument picks a section:
            // "1" also calls FlushUserInfo, "2", "4" and "5" select their radio buttons, and any
            // other value, including the default "", selects none.
            userInfoView.initUserInfo();//登录出现
            adornerLayer.Add(adornerUserInfo);
            //菜单

            if ("1" == menu)
            {
                userInfoView.RadioButton1_Checked(null, null);
                userInfoView.FlushUserInfo();//选择中心
            }

            if ("2" == menu)
            {
                userInfoView.RadioButton2_Checked(null, null);
            }
            if ("4" == menu)
            {
                userInfoView.RadioButton4_Checked(null, null);
            }

            if ("5" == menu)
            {
                userInfoView.RadioButton5_Checked(null, null);
            }

        }
        public void CloseUserInfo()//关闭个人信息界面
        {
            adornerLayer.Remove(adornerUserInfo);
        }
        public void ShowUpdate_Mandatory()//显示强制更新
        {
            adornerLayer.Add(adornerUpdateMandatory);
        }

        public void ShowUpdate(string version, string mandatory)//有新版本：强制更新直接显示，否则由用户决定是否更新
        {
            // A mandatory flag of "1" shows the update overlay without asking, because ||
            // short-circuits before MessageBox. Any other flag asks Yes/No and shows the overlay
            // only on Yes.
            if (mandatory == "1" || MessageBox.Show("发现新版本" + version + "，是否更新？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                ShowUpdate_Mandatory();
            }
        }

        public void CloseUpdate_Mandatory()//关闭强制更新
        {
            adornerLayer.Remove(adornerUpdateMandatory);
        }

        public void CloseWindow()//关闭主窗口
        {
            Close();
        }

        public void ShowWindow()//显示主窗口
        {
            Show();
        }

        public void ShowDubbingAnchor()//配音主播添加
        {
            adornerLayer.Add(adornerDubbingAnchor);
        }

        public void CloseDubbingAnchor()//关闭关闭配音主播
        {
            adornerLayer.Remove(adornerDubbingAnchor);
        }


       

        public void ShowBackgroundMusic()//显示背景音乐
        {
            adornerLayer.Add(adornerBackgroundMusic);
        }

        public void CloseBackgroundMusic()//关闭背景音乐
        {
            adornerLayer.Remove(adornerBackgroundMusic);
        }

        public void ShowCopywriting()//显示文案
        {
            adornerLayer.Add(adornerCopywriting);

        }

        public void CloseCopywriting( )//关闭文案
        {
            adornerLayer.Remove(adornerCopywriting);
        }

        public void ShowSampleTemplate()//显示样本
        {
            adornerLayer.Add(adornerSampleTemplate);
        }

        public void CloseSampleTemplate()//关闭样本
        {
            adornerLayer.Remove(adornerSampleTemplate);
        }

        public void ShowRightsPopup()//显示权益界面
        {
            adornerLayer.Add(adornerRights);
        }
        public void CloseRightsPopup()//关闭权益界面
        {
            adornerLayer.Remove(adornerRights);
        }

        public void ShowReportPopup()//显示手写举报
        {
           
            //判断出是否登录
            if (Utils.UserInfo.GetSettingString("userid") == null || Utils.UserInfo.GetSettingString("userid") == "")
            {
                // With no userid, it tries EnsureLoggedInSync first. If that fails, the login
                // popup is requested instead, which itself does nothing during guest binding, and
                // the report overlay is not shown.
                if (!Utils.GuestLogin.EnsureLoggedInSync())
                {
                    ShowLoginPopup(null, null);
                    return;
                }
            }
            adornerLayer.Add(adornerReport);
        }

        public void CloseReportPopup()//关闭手写举报
        {
            adornerLayer.Remove(adornerReport);
        }

        public void ShowPayRQCodeLoadingPopup(string payWay,string status)
        {
            // Adds the overlay in its waiting state: a payWay of "0" gets the WeChat prompt, and
            // any other value gets the Alipay one. The image stays hidden and the spinner visible
            // until ShowPayRQCodePopup supplies the code.
            adornerLayer.Add(adornerPayRQCode);
            //加载
            if (payWay == "0")
            {
                payRQCodePopup.dscText.Text = "请使用微信扫一扫支付";
            }
            else
            {
                payRQCodePopup.dscText.Text = "请使用支付宝扫一扫支付";
            }
            payRQCodePopup.erImage.Visibility=Visibility.Collapsed;
            payRQCodePopup.qrLoading.Visibility=Visibility.Visible;

        }

        public void ShowPayRQCodePopup(ImageSource rqCode)
        {
            // Only swaps the content; the overlay must already be open from
            // ShowPayRQCodeLoadingPopup for the code to be seen.
            payRQCodePopup.erImage.Source = rqCode;
            payRQCodePopup.erImage.Visibility = Visibility.Visible;
            payRQCodePopup.qrLoading.Visibility = Visibility.Collapsed;
        }

        
        public void ClosePayRQCodePopup()//隐藏支付二维码
        {
            adornerLayer.Remove(adornerPayRQCode);
        }

        public void vip_OrderFinish() 
        {
            vipView.OrderFinish();
        }

        public void ShowSetPopup()//显示设置
        {
            adornerLayer.Add(adornerSet);
        }
        public void CloseSetPopup()//关闭设置
        {
            adornerLayer.Remove(adornerSet);
        }

        //刷新颜色
        public void ChangeColor()
        {
            // Invokes the workspace's text-changed handler directly, which reruns its text-change
            // handling without editing the text.
            workSpace.Text_TextChanged(null,null);
        }

        private void ShowPolyphonicCharacterView(object sender, RoutedEventArgs e)
        {
            adornerLayer.Add(adornerPolyphonicWord_All);
            // Passes the current workspace text to the polyphonic overlay, then switches to the
            // workspace page, where ReplaceAllPolyphonicWord later writes its result.
            polyphonicWord_All.SetText(workSpace.text.Text);
            checkedMenu_1();
        }

        public void ClosePolyphonicCharacterView(object sender, RoutedEventArgs e)
        {
            adornerLayer.Remove(adornerPolyphonicWord_All);
        }


        public void ReplaceAllPolyphonicWord(string t)
        {
            // Setting Text is followed by an explicit Text_TextChanged call, so the workspace's
            // handler runs on the replaced text.
            workSpace.text.Text = t;
            workSpace.Text_TextChanged(null, null);
        }
        private void ShowUserInfo1(object sender, RoutedEventArgs e)
        {
            ShowUserInfo("1");

        }
        private void ShowUserInfo2(object sender, RoutedEventArgs e)
        {
            ShowUserInfo("2");

        }
        private void ShowUserInfo3(object sender, RoutedEventArgs e)
        {
            // The third avatar entry opens the works page rather than a user-info section.
            checkedMenu_17();
        }
        private void ShowUserInfo5(object sender, RoutedEventArgs e)
        {
            ShowUserInfo("5");
        }

        //退出了登录
        public void LoginOut(object sender, RoutedEventArgs e)
        {
            // Clears the guest flag and sends the logout request without awaiting it. It then
            // blanks the listed account settings, including both userid and userId and the guest
            // fields, and calls Clear_wxLoginQrcode. Finally ChangeLoginStatus finds an empty
            // userid and takes the logged-out branch.
            guestBindingRequired = false;
            Api.RequestApi.UserLogout(null);
            Utils.UserInfo.UpdateSettingString("userid", "");
            Utils.UserInfo.UpdateSettingString("userId", "");
            Utils.UserInfo.UpdateSettingString("vipendtime", "");
            Utils.UserInfo.UpdateSettingString("vipstatus", "");
            Utils.UserInfo.UpdateSettingString("userImage", "");
            Utils.UserInfo.UpdateSettingString("userName", "");
            Utils.UserInfo.UpdateSettingString("localUserImage", "");
            Utils.UserInfo.UpdateSettingString("telephone", "");
            Utils.UserInfo.UpdateSettingString("guestid", "");
            Utils.UserInfo.UpdateSettingString("isGuest", "");
            loginView.Clear_wxLoginQrcode();
            ChangeLoginStatus();//更新状态
        }

        //保存草稿快捷键CTRL + S
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {

            // Modifiers must equal Control exactly, so Ctrl+Shift+S does not save. The draft goes
            // to the "text" setting that MainWindow_Loaded restores on the next start.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {

                Utils.UserInfo.UpdateSettingString("text", workSpace.text.Text);
            }
        }

        //最大化
        private void Window_Max(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Maximized;
        }

        //最小化
        private void Window_Min(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        //还原
        private void Window_Revert(object sender,RoutedEventArgs e)
        {
            this.WindowState = WindowState.Normal;
        }

        //关闭窗口
        private void Window_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // 根据窗口状态改变按钮图标
            if (this.WindowState == WindowState.Maximized)
            {
                // Keeps one of the maximize and restore buttons visible: restore while maximized,
                // maximize in the normal or minimized state.
                windowMax.Visibility = Visibility.Collapsed;
                windowRevert.Visibility=Visibility.Visible;
            }
            else
            {
                windowMax.Visibility = Visibility.Visible;
                windowRevert.Visibility=Visibility.Collapsed;
            }
        }


        //显示权益
        public void ShowVipRight()
        {
           
            // vipRight and equity are created in Loaded, so this pair and the equity pair below
            // need the window to have loaded.
            adornerLayer.Add(adornerVipRight);
        }

        //关闭权益
        public void CloseVipRight()
        {
            adornerLayer.Remove(adornerVipRight);
        }

        //权益弹框

        public void ShowEquity()
        {
            adornerLayer.Add(adornerEquity);
        }

        public void CloseEquity()
        {
            adornerLayer.Remove(adornerEquity);
        }
    }
}
