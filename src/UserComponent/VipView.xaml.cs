/*
 * Drives a membership purchase panel: the user picks a product from a VIP or oil list and a
 * payment method, and the control requests a payment order, extracts a QR payload from the reply
 * and renders it as an image. Selection handlers set info and call ClickPay. ClickPay first runs
 * RefreshUI so papuo and isValidCoupon match the chosen product, then builds the order request and
 * sends it through GetPaymentOrder's per-account request cache. paymentVersion is shared by
 * ClickPay, RefreshPaymentAccount and RefreshWechatPayVisibility, and each bump makes replies to
 * earlier requests be dropped after their await. Account, VIP status and coupon flags are read
 * from and written to UserInfo settings, so what is shown follows whatever those settings hold at
 * call time.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static soldavik.Common.APP;
using soldavik.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Models;
using soldavik.Common;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Annotations;

namespace soldavik.UserComponent
{
    /// <summary>
    /// VipView.xaml 的交互逻辑
    /// </summary>
    public partial class VipView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created once, on the first load, and never replaced, so repeated Loaded events do not
        /// stack timers.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Resolved once when the control is constructed, taking the first open MainWindow. It
        /// stays null if none is open at that moment, and every close or navigation handler goes
        /// through it.
        /// </summary>
        private MainWindow _mainWindow = System.Windows.Application.Current.Windows.Cast<System.Windows.Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;
        /// <summary>
        /// Currently selected product. ClickPay, RefreshUI and the price refresh methods all read
        /// it, and ClickPay does nothing while it is null.
        /// </summary>
        public VipInfoModel info
        {
            get; set;
        }

        public VipViewModel model
        {
            get; set;
        }

        /// <summary>
        /// 0 means the VIP product list is shown and 1 the oil list. ClickVip uses it to choose
        /// which list to search by selectProductIndex.
        /// </summary>
        public int selectedTabIndex = 0;
        

        public int selectProductIndex
        {
            get; set;
        }

        /// <summary>
        /// 0 selects the WeChat path in ClickPay (WX_NATIVE) and 1 the Alipay path (ALI_QR).
        /// ApplyPaymentVisibility forces it to 1 when WeChat pay is hidden.
        /// </summary>
        public int isWxPay
        {
            get; set;
        }
        /// <summary>
        /// Coupon amount subtracted from the lifetime product's price. RefreshUI sets it to
        /// APP.Coupon or 0.
        /// </summary>
        public int papuo
        {
            get; set;
        }
        /// <summary>
        /// Set by RefreshUI. When true, ClickPay adds the coupon id to the order request.
        /// </summary>
        public bool isValidCoupon
        {
            get; set;
        }
        public int dseconds
        {
            get; set;
        }

        /// <summary>
        /// Last good QR payload per method and product, keyed as "ali" or "wx" followed by the
        /// productid. It is reused when the server answers 200401, and it is replaced with an empty
        /// object when the account changes.
        /// </summary>
        private JObject CodeUrlCaches = new JObject();
        /// <summary>
        /// Whether the cached Alipay payload was a subscription payload, stored under the same key
        /// as in CodeUrlCaches.
        /// </summary>
        private JObject SubscriptionCaches = new JObject();
        /// <summary>
        /// Incremented on each ClickPay and on account or payment-method changes. A ClickPay
        /// compares its captured value after awaiting and quits if anything changed meanwhile. For
        /// example, clicking product A captures 5 and clicking B captures 6, so A's late reply is
        /// ignored because 5 is no longer current.
        /// </summary>
        private int paymentVersion;
        private string paymentAccountId;
        /// <summary>
        /// Shared order requests keyed by user id plus serialized parameters, with their creation
        /// times kept in paymentRequestTimes. Both dictionaries are written and removed together.
        /// </summary>
        private readonly Dictionary<string, Task<JObject>> paymentRequests = new Dictionary<string, Task<JObject>>();
        private readonly Dictionary<string, DateTime> paymentRequestTimes = new Dictionary<string, DateTime>();

        /// <summary>
        /// Reuses a pending request for the same key however old it is, and a completed one for
        /// under three minutes; otherwise it starts a new Alipay or WeChat order. A reply whose
        /// code is not "0", or that holds no QR payload, is evicted so the next call asks again. An
        /// exception also evicts the entry and is rethrown to the caller. Two quick clicks with the
        /// same user, product and method therefore share one request.
        /// </summary>
        private async Task<JObject> GetPaymentOrder(JObject param, bool alipay)
        {
            // The serialized parameters include productid, paycode and any coupon id, so changing
            // any of them gives a separate cache entry.
            string key = $"{UserInfo.GetSettingString("userid")}:{param.ToString(Formatting.None)}";
            if (!paymentRequests.TryGetValue(key, out Task<JObject> request)
                || request.IsCompleted && paymentRequestTimes.TryGetValue(key, out DateTime created)
                && DateTime.UtcNow - created >= TimeSpan.FromMinutes(3))
            {
                request = alipay ? NewRequestApi.AliUnifiedOrder(param) : NewRequestApi.WxUnifiedOrder(param);
                paymentRequests[key] = request;
                paymentRequestTimes[key] = DateTime.UtcNow;
            }
            try
            {
                var result = await request;
                // GetPaymentQr is called here only to test whether a payload exists; the reply is
                // returned either way.
                if ((string)result?["code"] != "0" || string.IsNullOrWhiteSpace(GetPaymentQr(result, alipay, out _)))
                {
                    paymentRequests.Remove(key);
                    paymentRequestTimes.Remove(key);
                }
                return result;
            }
            catch
            {
                paymentRequests.Remove(key);
                paymentRequestTimes.Remove(key);
                throw;
            }
        }

        /// <summary>
        /// Acts only when the user id setting differs from the last one seen. It then invalidates
        /// in-flight replies and drops both QR caches. When logged out it shows the placeholder
        /// image and login prompt, and when the control is visible with a product chosen it
        /// requests a fresh QR.
        /// </summary>
        public void RefreshPaymentAccount()
        {
            var accountId = UserInfo.GetSettingString("userid");
            if (paymentAccountId == accountId) return;

            paymentAccountId = accountId;
            paymentVersion++;
            CodeUrlCaches = new JObject();
            SubscriptionCaches = new JObject();
            priceList.IsEnabled = true;
            erImage.Source = string.IsNullOrWhiteSpace(accountId)
                ? new BitmapImage(new Uri("../Assets/Images/Vip/ercode.png", UriKind.Relative))
                : null;
            payStatus.Text = string.IsNullOrWhiteSpace(accountId) ? "请登录后进行扫码" : "正在获取支付二维码…";
            if (IsVisible && info != null) ClickPay();
        }

        /// <summary>
        /// The initial isWxPay of 0 may be switched to 1 right away by ApplyPaymentVisibility if
        /// WeChat pay is hidden.
        /// </summary>
        public VipView()
        {
            InitializeComponent();
            this.model = new VipViewModel();
            this.DataContext = model;
            isWxPay = 0;
            ApplyPaymentVisibility();
            papuo = 0;
            dseconds = PyeTools.GetSecondsToEndOfDay();
            // The handler runs on every Loaded event, not just the first.
            this.Loaded += (sender, e) => VipView_Loaded(sender, e);
        }

        /// <summary>
        /// Runs on each load. It re-checks the account and resets to the VIP panel, and on the
        /// first load only it picks the lifetime product. It then requests a payment QR, starts the
        /// midnight countdown and refreshes member status. With an empty VIP list it stops after
        /// the panel reset.
        /// </summary>
        private async void VipView_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshPaymentAccount();
            ApplyPaymentVisibility();
            vip.Visibility = Visibility.Visible;
            coupon.Visibility = Visibility.Collapsed;

            if (model.VipInfoModels.Count == 0)
                return;

            if (info == null)
            {
                info = model.VipInfoModels[0];
                SelectedLifetime();
            }

            RefreshUI();
            selectProductIndex = info.index;
            ClickPay();

            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = TimeSpan.FromMilliseconds(100);
                // Each 100 ms tick shows the time left until the next local midnight, written both
                // as one string and as four separate fields. At 22:30:15.250 that is 01:29:44.750.
                _timer.Tick += (s, ee) =>
                {
                    var now = DateTime.Now;
                    var target = now.Date.AddDays(1);
                    var difference = target - now;

                    string hour = difference.Hours.ToString("00");
                    string minute = difference.Minutes.ToString("00");
                    string second = difference.Seconds.ToString("00");
                    string millisecond = difference.Milliseconds.ToString("000");

                    // 更新界面
                    cutdownTime.Text = $"{hour}:{minute}:{second}.{millisecond}";
                    hour2.Text = hour;
                    minute2.Text = minute;
                    second2.Text = second;
                    millisecond2.Text = millisecond;
                };
                _timer.Start();
            }

            RefreshVip();
        }

        /// <summary>
        /// Chooses the first lifetime product, or the first product when none is lifetime, and
        /// makes it the only checked one in the VIP list. An empty list leaves info and the checks
        /// unchanged.
        /// </summary>
        public void SelectedLifetime()
        {
            var checkInfo = model.VipInfoModels.FirstOrDefault(product => product.IsLifetime)
                ?? model.VipInfoModels.FirstOrDefault();
            if (checkInfo == null) return;

            info = checkInfo;
            for (int i = 0; i < model.VipInfoModels.Count; i++)
            {
                var item = model.VipInfoModels[i];
                if (item == checkInfo)
                {
                    item.isChecked = true;
                }
                else
                {
                    item.isChecked = false;
                }
            }
        }

        /// <summary>
        /// When logged in, fetches user rights from the server and copies userid, vipendtime and
        /// vipstatus into settings. It then redraws the name, membership text, coupon banner and
        /// tab visibility from those settings. Because of the await, the UI part runs after the
        /// reply, and a null reply leaves the old settings in place.
        /// </summary>
        public async void RefreshVip()
        {
            if (UserInfo.GetSettingString("userid").Length > 0)
            {
                JObject resultDatas;
                resultDatas = await NewRequestApi.GetUserRight(new JObject());

                if (resultDatas != null)
                {
                    UserInfo.UpdateSettingString("userid", resultDatas["userid"].ToString());
                    UserInfo.UpdateSettingString("vipendtime", resultDatas["vipendtime"].ToString());
                    UserInfo.UpdateSettingString("vipstatus", resultDatas["vipstatus"].ToString());
                }
            }

            // The display name falls back from userName to telephone to a label built from the
            // user id. With none of these, the oil tab is hidden and the VIP tab is checked.
            if (UserInfo.GetSettingString("userName").Length > 0)
            {
                userName.Text = UserInfo.GetSettingString("userName");
            }
            else if (UserInfo.GetSettingString("telephone").Length > 0)
            {
                userName.Text = UserInfo.GetSettingString("telephone");
            }
            else
            {
                if (UserInfo.GetSettingString("userid").Length > 0)
                {
                    userName.Text = "用户" + UserInfo.GetSettingString("userid");
                }
                else
                {
                    userName.Text = "您尚未登录";
                    oilMenu.Visibility = Visibility.Collapsed;
                    oilList.Visibility = Visibility.Collapsed;
                    vipMenu.IsChecked = true;
                }
            }

            if (UserInfo.GetSettingString("vipstatus") == "1")
            {
                // The first dash-separated part of vipendtime is read as a year, and anything
                // above 2100 is shown as lifetime membership. If that part is 2199 the lifetime
                // text is shown; a lower year shows the stored string as it is. A first part that
                // is not numeric makes Convert.ToInt32 throw.
                var strArray = UserInfo.GetSettingString("vipendtime").Split('-');
                int time = Convert.ToInt32(strArray[0]);
                if (time > 2100)
                {
                    vipInfo.Text = "会员日期：终身会员";
                }
                else
                {
                    string stTime = UserInfo.GetSettingString("vipendtime").ToString();
                    vipInfo.Text = "会员日期：" + stTime;
                }

                noCoupon.Visibility = System.Windows.Visibility.Visible;
                showCoupon.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                vipInfo.Text = "您还不是会员哦！";

                // papuo here is whatever RefreshUI last set.
                if (papuo > 0)
                {
                    chargeActivity.Text = "新人限时优惠" + papuo.ToString() + "元";
                    noCoupon.Visibility = System.Windows.Visibility.Collapsed;
                    showCoupon.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    noCoupon.Visibility = System.Windows.Visibility.Visible;
                    showCoupon.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            if (selectedTabIndex == 0)
            {
                vipMenu.IsChecked = true;
            }
            else
            {
                oilMenu.IsChecked = true;
            }

            // The oil tab is only offered to members.
            if (UserInfo.GetSettingString("vipstatus") == "1")
            {
                oilMenu.Visibility = Visibility.Visible;
            }
            else
            {
                oilMenu.Visibility = Visibility.Collapsed;
                oilList.Visibility = Visibility.Collapsed;
            }

            // Whatever happened above, a logged-out user ends with the placeholder QR image.
            if (UserInfo.GetSettingString("userid").Trim().Length == 0)
                    {
                        erImage.Source = new BitmapImage(new Uri("../Assets/Images/Vip/ercode.png", UriKind.Relative));
            }
        }

        private void ClickWechatPay(object sender, RoutedEventArgs e)
        {
        }
        private void ClickAliPay(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Decides whether the coupon applies and sets papuo, isValidCoupon, the price text and the
        /// coupon banners. ClickPay calls it before building each order so these values match the
        /// current product. The coupon applies only when the user is not a member with an id and
        /// the ShowCoupon setting is "1", and even then only the lifetime product is discounted.
        /// </summary>
        public void RefreshUI()
        {
            if (!(UserInfo.GetSettingString("vipstatus") == "1" && UserInfo.GetSettingString("userId") != "") || UserInfo.GetSettingString("userId") == null)
            {
                if (UserInfo.GetSettingString("ShowCoupon") is string showCouponSetting && showCouponSetting.Equals("1"))
                {
                    papuo = APP.Coupon;

                   if(info.IsLifetime)
                    {
                        couponView.Visibility = System.Windows.Visibility.Visible;
                        isValidCoupon = true;
                        // With a realprice of "199" and a coupon of 30, the price shows 169. A
                        // realprice that does not parse as a number makes Double.Parse throw.
                        price.Text =(Double.Parse(info.realprice) - papuo).ToString();
                    }else
                    {
                        couponView.Visibility = System.Windows.Visibility.Collapsed;
                        price.Text = Double.Parse(info.realprice).ToString();
                        isValidCoupon = false;
                    }
                    
                    chargeActivity.Text = "新人限时优惠" + papuo.ToString() + "元";
                
                    noCoupon.Visibility = System.Windows.Visibility.Collapsed;
                    showCoupon.Visibility = System.Windows.Visibility.Visible;

                    CouponValue.Text = APP.Coupon.ToString();
                    couponNum.Text = APP.Coupon.ToString() ?? "";

                }
                else
                {
                    papuo = 0;
                    noCoupon.Visibility = System.Windows.Visibility.Visible;
                    showCoupon.Visibility = System.Windows.Visibility.Collapsed;
                    couponView.Visibility= System.Windows.Visibility.Collapsed;
                    
                    price.Text = info.realprice.ToString();
                    isValidCoupon = false;

                }
            }
            else
            {
                papuo = 0;
                noCoupon.Visibility = System.Windows.Visibility.Visible;
                showCoupon.Visibility = System.Windows.Visibility.Collapsed;
                couponView.Visibility = System.Windows.Visibility.Collapsed;
                price.Text = info.realprice.ToString();
                isValidCoupon = false;
            }

            // The promo card always shows the lifetime product's price with and without the
            // coupon, whichever product is selected. Without a lifetime product the method returns
            // here.
            if (model.VipInfoModels != null && model.VipInfoModels.Count > 0)
            {
                var lifetimeProduct = model.VipInfoModels.FirstOrDefault(product => product.IsLifetime);
                if (lifetimeProduct == null) return;

                OriginalPrice.Text = lifetimeProduct.realprice;

                CouponPrice.Text = (Double.Parse(lifetimeProduct.realprice) - APP.Coupon).ToString();

                CouponValue.Text = APP.Coupon.ToString();

            }



        }
        /// <summary>
        /// Shows the placeholder when no user id is stored; otherwise it requests a payment QR for
        /// the current product.
        /// </summary>
        public void LoadUserInfo()
        {
            if (UserInfo.GetSettingString("userid") == "" || UserInfo.GetSettingString("userid") == null)
            {
                erImage.Source = new BitmapImage(new Uri("../Assets/images/Vip/ercode.png", UriKind.Relative));
            }
            else
            {
                ClickPay();
            }
        }
        /// <summary>
        /// Looks up the product matching selectProductIndex in the list of the active tab. If none
        /// matches, the current product is kept.
        /// </summary>
        private void ClickVip(object sender, RoutedEventArgs e)
        {
            info = (selectedTabIndex == 0 ? model.VipInfoModels : model.OilInfoModels)
                .FirstOrDefault(product => product.index == selectProductIndex) ?? info;
            ClickPay();
        }

        /// <summary>
        /// The product comes from the sender's DataContext. If that is not a VipInfoModel, info
        /// becomes null and reading its index throws.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            VipInfoModel selectedProduct = (sender as FrameworkElement).DataContext as VipInfoModel;
            info = selectedProduct;
            selectProductIndex = info.index;
            ClickPay();
        }
        private void ClickFinish(object sender, MouseButtonEventArgs e)
        {
            OrderFinish();
            _mainWindow.CloseVip();
          
        }
        /// <summary>
        /// Stores the selected product's price as lastFee before asking Login to reload the user
        /// info.
        /// </summary>
        public void OrderFinish()
        {
            UserInfo.UpdateSettingString("lastFee", info.realprice.ToString());
            Login.GetUserInfo();
        }

        private void ClickRefresh(object sender, MouseButtonEventArgs e)
        {
            if (UserInfo.GetSettingString("userid").Trim().Length == 0)
            {
                _mainWindow.CloseVip();
                _mainWindow.ShowLoginPopup(null, null);
            }
            else
            {
                ClickPay();
            }
        }
        /// <summary>
        /// A non-member who has not yet seen the coupon gets the coupon panel instead of closing,
        /// and ShowCoupon is set to "1" so the next close goes through. OrderFinish runs in every
        /// branch.
        /// </summary>
        private void ClickClose(object sender, MouseButtonEventArgs e)
        {
            if (UserInfo.GetSettingString("vipstatus") == "1")
            {
                _mainWindow.CloseVip();
            }
            else
            {
                if (UserInfo.GetSettingString("ShowCoupon") is string showCoupon && showCoupon.Equals("1"))
                {
                    _mainWindow.CloseVip();
                }
                else
                {
                    coupon.Visibility = Visibility.Visible;
                    vip.Visibility = Visibility.Collapsed;
                    UserInfo.UpdateSettingString("ShowCoupon", "1");
                }

            }
            OrderFinish();
        }

        /// <summary>
        /// Ignored while WeChat pay is hidden, so isWxPay cannot be set back to 0 then.
        /// </summary>
        private void ClickWxCharge(object sender, RoutedEventArgs e)
        {
            if (!IsWechatPayVisible) return;
            isWxPay = 0;
            wechatChecked.Source = new BitmapImage(new Uri("../Assets/Images/Vip/selected.png", UriKind.Relative));
            alipayChecked.Source = new BitmapImage(new Uri("../Assets/Images/Vip/unSelect.png", UriKind.Relative));
            ClickPay();
        }

        private void ClickZhiCharge(object sender, RoutedEventArgs e)
        {
            isWxPay = 1;
            wechatChecked.Source = new BitmapImage(new Uri("../Assets/Images/Vip/unSelect.png", UriKind.Relative));
            alipayChecked.Source = new BitmapImage(new Uri("../Assets/Images/Vip/selected.png", UriKind.Relative));
            ClickPay();
        }

        /// <summary>
        /// Requests and displays a payment QR for info with the selected method. The version and
        /// user id are captured before the await; if either has changed when the reply arrives, the
        /// reply is discarded. Code "0" renders and caches the payload, and code 200401 reuses the
        /// cached payload for that method and product. Other codes show the server message, and a
        /// null reply shows a generic failure box.
        /// </summary>
        private async void ClickPay()
        {
            if (info == null) return;
            ApplyPaymentVisibility();
            var version = ++paymentVersion;
            var requestAccountId = UserInfo.GetSettingString("userid");

            // Must run before the coupon check below, because it sets papuo and isValidCoupon for
            // the current product.
            RefreshUI();

            Advertisement.AdClickVip();

            JObject param = new JObject();

            int price;
            if (info.IsLifetime)
            {   
                //终身会员减去优惠
                price = PyeTools.GetInt(info.realprice) - papuo;
            }
            else
            {
                //其他套餐价格不用减去优惠
                price = PyeTools.GetInt(info.realprice);
            }
           
            
            param.Add("productid", info.productid);
            
            //优惠有效时使用优惠券
            if(isValidCoupon)
            {
                param.Add("coupoid",APP.Couponid);
            }

            // Logged-out users get the placeholder and no order request.
            if (UserInfo.GetSettingString("userid").Length == 0)
            {
                erImage.Source = new BitmapImage(new Uri("../Assets/Images/Vip/ercode.png", UriKind.Relative));
                return;
            }

            erImage.Source = null;
            payStatus.Text = "正在获取支付二维码…";

            if (isWxPay == 1)
            {
                // The price list is locked while the order is pending. Only the call that is still
                // current re-enables it after the reply.
                priceList.IsEnabled = false;
                param.Add("paycode", "ALI_QR");
                JObject resultDatas = await GetPaymentOrder(param, true);
                if (version != paymentVersion || requestAccountId != UserInfo.GetSettingString("userid")) return;
                priceList.IsEnabled = true;

                string key = $"ali{info.productid}";
                if (resultDatas != null)
                {
                    string code = resultDatas["code"].ToString();
                    if (code.Equals("0"))
                    {
                        string code_url = GetPaymentQr(resultDatas, true, out bool subscription);
                        ToPay(code_url, subscription);
                        SubscriptionCaches[key] = subscription;
                        CodeUrlCaches[key] = code_url;
                    }
                    else if (code.Equals("200401"))
                    {
                        // Indexing a JObject with a missing key gives null, so a product with
                        // nothing cached falls through to ToPay(null) and its retry prompt.
                        if (CodeUrlCaches[key] != null)
                        {
                            string code_url = CodeUrlCaches[key].ToString();
                            ToPay(code_url, SubscriptionCaches[key]?.Value<bool>() ?? false);
                        }
                        else ToPay(null);
                    }
                    else
                    {
                        string msg = resultDatas["msg"].ToString();
                        System.Windows.MessageBox.Show(msg, "");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show($"获取支付二维码失败", "");
                }

            }
            else
            {
                priceList.IsEnabled = false;
                param.Add("paycode", "WX_NATIVE");

                JObject resultDatas = await GetPaymentOrder(param, false);
                // Also quits if WeChat pay was hidden while waiting, so a WeChat QR never appears
                // after the switch to Alipay.
                if (version != paymentVersion || !IsWechatPayVisible || requestAccountId != UserInfo.GetSettingString("userid")) return;

                priceList.IsEnabled = true;
                string key = $"wx{info.productid}";
                if (resultDatas != null)
                {
                    string code = resultDatas["code"].ToString();
                    if (code.Equals("0"))
                    {
                        string code_url = GetPaymentQr(resultDatas, false, out _);
                        ToPay(code_url);
                        CodeUrlCaches[key] = code_url;
                    }
                    else if (code.Equals("200401"))
                    {
                        if (CodeUrlCaches[key] != null)
                        {
                            string code_url = CodeUrlCaches[key].ToString();
                            ToPay(code_url);
                        }
                        else ToPay(null);
                    }
                    else
                    {
                        string msg = resultDatas["msg"].ToString();
                        System.Windows.MessageBox.Show(msg, "");
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show($"获取支付二维码失败", "");
                }
            }


        }

        /// <summary>
        /// Any value other than "0", including an empty setting, counts as visible.
        /// </summary>
        private bool IsWechatPayVisible => UserInfo.GetSettingString("isShowWechatPay") != "0";

        /// <summary>
        /// Shows or hides the WeChat panel, moves a WeChat selection to Alipay when WeChat is
        /// hidden, and redraws both check marks from isWxPay.
        /// </summary>
        private void ApplyPaymentVisibility()
        {
            WechatPayPanel.Visibility = IsWechatPayVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            if (!IsWechatPayVisible && isWxPay == 0) isWxPay = 1;
            wechatChecked.Source = new BitmapImage(new Uri(isWxPay == 0 ? "../Assets/Images/Vip/selected.png" : "../Assets/Images/Vip/unSelect.png", UriKind.Relative));
            alipayChecked.Source = new BitmapImage(new Uri(isWxPay == 1 ? "../Assets/Images/Vip/selected.png" : "../Assets/Images/Vip/unSelect.png", UriKind.Relative));
        }

        public void RefreshWechatPayVisibility()
        {
            // Computed before ApplyPaymentVisibility, because that call changes isWxPay and would
            // hide the switch.
            bool switchedToZhifubao = !IsWechatPayVisible && isWxPay == 0;
            ApplyPaymentVisibility();
            if (switchedToZhifubao)
            {
                // Bumping the version drops any WeChat reply still pending, and re-enabling the
                // price list undoes the lock that request had set.
                paymentVersion++;
                priceList.IsEnabled = true;
                erImage.Source = null;
                payStatus.Text = "请使用支付宝扫描左侧二维码支付";
                if (IsLoaded && info != null) ClickPay();
            }
        }

        /// <summary>
        /// Finds the QR payload in a reply by searching data.paydata, then paydata, then data, then
        /// the reply itself. Within that object it tries the keys qrCode, codeUrl, code_url and
        /// qr_code in order. For Alipay only, an alipaySchema or body value is returned when no QR
        /// key is set, and subscription is then true. For example,
        /// {"data":{"paydata":{"codeUrl":"x"}}} gives "x" with subscription false, and a null reply
        /// gives null.
        /// </summary>
        internal static string GetPaymentQr(JObject result, bool alipay, out bool subscription)
        {
            subscription = false;
            var data = result?["data"] as JObject;
            var paydata = data?["paydata"] as JObject ?? result?["paydata"] as JObject ?? data ?? result;
            if (paydata == null) return null;

            foreach (var key in new[] { "qrCode", "codeUrl", "code_url", "qr_code" })
            {
                var value = (string)paydata[key];
                if (!string.IsNullOrWhiteSpace(value)) return value;
            }

            if (alipay)
            {
                foreach (var key in new[] { "alipaySchema", "body" })
                {
                    var value = (string)paydata[key];
                    if (string.IsNullOrWhiteSpace(value)) continue;
                    subscription = true;
                    return value;
                }
            }

            return null;
        }

        /// <summary>
        /// Clears the image first, so a failure never leaves an earlier QR on screen. A blank
        /// payload shows the retry text. Otherwise the prompt names the subscription, Alipay or
        /// WeChat, and the payload is drawn only when a user id is stored; any drawing exception
        /// becomes the retry text.
        /// </summary>
        private void ToPay(string code_url, bool subscription = false)
        {
            erImage.Source = null;
            if (string.IsNullOrWhiteSpace(code_url))
            {
                payStatus.Text = "获取支付二维码失败，请点击二维码重试";
                return;
            }

            payStatus.Text = subscription ? "请使用支付宝扫码开通连续订阅，可在支付宝取消自动续费" :
                             isWxPay == 1 ? "请使用支付宝扫描左侧二维码支付" : "请使用微信扫描左侧二维码支付";

            if (UserInfo.GetSettingString("userid").Length > 0)
            {
                try
                {
                    erImage.Source = CreateEr.Create(code_url);
                }
                catch (Exception e)
                {
                    code_url = e.Message;
                    payStatus.Text = "获取支付二维码失败，请点击二维码重试";
                }

            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.ShowEquity();
        }

        private void ShowVipRights(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.ShowVipRight();
        }


        private void Close(object sender, MouseButtonEventArgs e)
        {
            _mainWindow.CloseVip();
        }

        /// <summary>
        /// Returns from the coupon panel to the VIP panel and selects the lifetime product.
        /// RefreshUI inside ClickPay then discounts it when the coupon applies, and its QR is
        /// requested.
        /// </summary>
        private void UserCoupon(object sender, MouseButtonEventArgs e)
        {
            vip.Visibility = Visibility.Visible;
            coupon.Visibility = Visibility.Collapsed;
            SelectedLifetime();
            DataContext = this.model;
            // 这里执行使用优惠券的逻辑
            ClickPay();



        }
        /// <summary>
        /// UseShellExecute lets the system open the protocol address with its default handler.
        /// </summary>
        private void ShowProtocol(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo(APP.ProtocolUrl) { UseShellExecute = true });
        }

        /// <summary>
        /// Switches to the VIP tab and takes the last checked VIP product as info, then requests a
        /// QR and redraws the price.
        /// </summary>
        public void ShowVip(object sender, RoutedEventArgs e)
        {
            vipMenu.IsChecked = true;
            priceList.Visibility = Visibility.Visible;
            oilList.Visibility = Visibility.Collapsed;
            selectedTabIndex = 0;
            for (int i = 0; i < model.VipInfoModels.Count; i++)
            {
                VipInfoModel item = model.VipInfoModels[i];
                if (item.IsChecked)
                {
                    info = item;
                }
            }
            ClickPay();
            RefreshVipPrice();
        }
        /// <summary>
        /// Applies papuo only to the lifetime product, and only when papuo is nonzero.
        /// </summary>
        private void RefreshVipPrice()
        {
            if (info == null) return;
            if (info.IsLifetime)
            {
                if (papuo != 0)
                {
                    couponView.Visibility = Visibility.Visible;
                    price.Text = (Double.Parse(info.realprice) - papuo).ToString();
                }
                else
                {
                    couponView.Visibility = Visibility.Collapsed;
                    price.Text = info.realprice.ToString();
                }
            }
            else
            {
                couponView.Visibility = Visibility.Collapsed;
                price.Text = info.realprice;
            }
        }
        /// <summary>
        /// Mirrors ShowVip for the oil list; oil products never show the coupon.
        /// </summary>
        public void ShowOil(object sender, RoutedEventArgs e)
        {
            oilMenu.IsChecked = true;
            priceList.Visibility = Visibility.Collapsed;
            oilList.Visibility = Visibility.Visible;
            selectedTabIndex = 1;
            for (int i = 0; i < model.OilInfoModels.Count; i++)
            {
                VipInfoModel item = model.OilInfoModels[i];
                if (item.IsChecked)
                {
                    info = item;
                }
            }
            ClickPay();
            RefreshOilPrice();
        }
        /// <summary>
        /// Oil prices are shown without discount, and info must not be null here.
        /// </summary>
        private void RefreshOilPrice()
        {
            couponView.Visibility = Visibility.Collapsed;
            price.Text = info.realprice;
        }

        /// <summary>
        /// As in RadioButton_Checked, a sender whose DataContext is not a VipInfoModel leaves info
        /// null and makes the next line throw. The price is redrawn after ClickPay so the oil price
        /// replaces the one RefreshUI wrote.
        /// </summary>
        private void OilButton_Checked(object sender, RoutedEventArgs e)
        {
            VipInfoModel selectedProduct = (sender as FrameworkElement).DataContext as VipInfoModel;
            info = selectedProduct;
            selectProductIndex = info.index;
            ClickPay();
            RefreshOilPrice();
        }
    }
}
