/*
 * Backs a WPF user panel that shows the signed-in account from stored settings and switches among
 * five menu sections (profile, consumption records, record choice for invoicing, about, points) by
 * toggling panel visibility. Consumption records and points load asynchronously. A shared request
 * counter, bumped on unload and whenever a section is chosen, is compared with the current menu,
 * user id and visibility after each await, so late responses are dropped. PreInvoice stores the
 * picked record in a static field; the company and personal invoice handlers read it to build the
 * request that Invoice submits. Window-level actions (closing, logout, binding, oil popup) go to
 * the first open MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;
using soldavik.Models;
using soldavik.Utils;

namespace soldavik.UserComponent;

/// <summary>
///     UserInfoView.xaml 的交互逻辑
/// </summary>
public partial class UserInfoView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
{
    /// <summary>
    /// Record chosen for invoicing, set by PreInvoice from the clicked element's DataContext and
    /// read by both invoice handlers; being static, it is shared by every instance of this control
    /// and stays null until a record is picked.
    /// </summary>
    private static RecordsOfConsumptionModle recordsOfConsumptionModle;

    /// <summary>
    /// Replaced as a whole on each successful load; the invoice handlers only check its Count to
    /// decide whether any consumption exists.
    /// </summary>
    private List<RecordsOfConsumptionModle> recordsOfConsumptionList = new List<RecordsOfConsumptionModle>();

    /// <summary>
    /// Resolved once, when the control is built, as the first open window of type MainWindow; it is
    /// null if no such window is open at that moment.
    /// </summary>
    private MainWindow? _mainWindow =
        (Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow)) as MainWindow;
    /// <summary>
    /// Generation counter for async loads: loaders capture it before awaiting and discard their
    /// result if it changed. Example: records load starts with 1, the user opens About (2), so the
    /// response for 1 is ignored.
    /// </summary>
    private int consumptionRequestVersion;
    public UserInfoView()
    {
        InitializeComponent();
        // Shows the profile section before loading; this also calls FlushUserInfo when the userId
        // box is still empty.
        RadioButton1_Checked(null, null);
        Loaded += UserInfoView_Loaded;
        // Bumping on unload makes any pending load see a stale version and leave the detached
        // control untouched.
        Unloaded += (_, _) => consumptionRequestVersion++;
    }
    /// <summary>
    /// Runs on every Loaded event: refreshes the display from settings, attaches a new view model
    /// and empties the invoice inputs.
    /// </summary>
    private void UserInfoView_Loaded(object sender, RoutedEventArgs e)
    {
        initUserInfo();
        DataContext = new GetRecordsViewModel();
        ClearText();
    }

    public void initUserInfo()
    {
        // Name choice: a name starting with the guest prefix is shown only when isGuest is "1";
        // otherwise it falls back to telephone, then to the prefix plus userid. Example: a
        // guest-prefixed name with isGuest "0" shows the telephone if one is stored.
        string text = UserInfo.GetSettingString("userName").Trim();
        bool isGuest = text.StartsWith("游客", StringComparison.Ordinal);
        if (text.Length > 0 && !(isGuest && UserInfo.GetSettingString("isGuest") != "1"))
        {
            userName.Text = text;
        }
        else if (UserInfo.GetSettingString("telephone").Length > 0)
        {
            userName.Text = UserInfo.GetSettingString("telephone");
        }
        else
        {
            userName.Text = "用户" + UserInfo.GetSettingString("userid");
        }
        userId.Text = UserInfo.GetSettingString("userid");
        if (UserInfo.GetSettingString("vipstatus") == "1")
        {
            string endText = UserInfo.GetSettingString("vipendtime");
            // The first four characters are read as a year; an end year more than 30 above the
            // current one (e.g. 60 ahead) shows the lifetime label, while 5 ahead shows the raw
            // text. Short or non-numeric text also shows the raw text, or the generic VIP line if
            // blank.
            if (endText.Length >= 4 && int.TryParse(endText.Substring(0, 4), out int endYear) &&
                endYear - DateTime.Now.Year > 30)
            {
                vipInfo.Text = "会员日期：终身会员";
            }
            else
            {
                vipInfo.Text = string.IsNullOrWhiteSpace(endText) ? "您已是VIP会员" : "会员日期：" + endText;
            }
            // The points menu entry is available only to VIP accounts.
            userInfoMenu5.Visibility = Visibility.Visible;
        }
        else
        {
            vipInfo.Text = "您还不是VIP会员，充值会员享特权";
            userInfoMenu5.Visibility = Visibility.Collapsed;
        }
        currentVersion.Text = APP.CurrentVersion;
        RefreshBindingState();
    }

    /// <summary>
    /// The bind button appears only for guest accounts.
    /// </summary>
    public void RefreshBindingState()
    {
        bindAccountBtn.Visibility = UserInfo.GetSettingString("isGuest") == "1"
            ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Captures the version and user id before the network call so the result can be checked
    /// against the state after the await; exceptions from getBills are caught here.
    /// </summary>
    public async void initRecordsOfConsumption()
    {
        int requestVersion = ++consumptionRequestVersion;
        string requestUserId = UserInfo.GetSettingString("userid");
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        JObject? result;
        try
        {
            result = await RequestApi.getBills();
        }
        catch (Exception exception)
        {
            System.Diagnostics.Trace.WriteLine("消费记录加载失败：" + exception);
            // The failure message appears only if this request is still current and the records
            // section is still open and visible.
            if (requestVersion == consumptionRequestVersion && userInfoMenu2.IsChecked == true && IsVisible)
                MessageBox.Show("消费记录加载失败，请稍后重试。", "提示");
            return;
        }

        // Drops the response if another load or section change happened, the user switched
        // accounts, or the control is hidden.
        if (requestVersion != consumptionRequestVersion || userInfoMenu2.IsChecked != true ||
            requestUserId != UserInfo.GetSettingString("userid") || !IsVisible)
            return;

        // A history that is neither an array nor a string holding one yields null and is reported
        // as a load failure.
        JArray? history = ParseConsumptionHistory(result?["history"]);
        if (history == null)
        {
            MessageBox.Show("消费记录加载失败，请稍后重试。", "提示");
            return;
        }

        // Empty history clears the grid and the stored list, so the invoice handlers then refuse
        // with the no-consumption message, and the empty placeholder is shown.
        if (history.Count == 0)
        {
            recordsOfConsumption.ItemsSource = null;
            recordsOfConsumptionList.Clear();
            EmptyRecordsOfConsumption.Visibility = Visibility.Visible;
            visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
            return;
        }

        List<RecordsOfConsumptionModle> recordsOfConsumptionList_ = new List<RecordsOfConsumptionModle>();
        // Every entry is read as an object with all seven keys, passed as strings in this order to
        // the record constructor.
        foreach (JObject item in history)
        {
            RecordsOfConsumptionModle record = new RecordsOfConsumptionModle(item["description"]!.ToString(), item["time"]!.ToString(), item["userid"]!.ToString(), item["fee"]!.ToString(), item["tradeno"]!.ToString(), item["type"]!.ToString(), item["bill_id"]!.ToString());
            recordsOfConsumptionList_.Add(record);
        }

        // The new list is built fully before it is bound, so the grid never shows a partly filled
        // list.
        recordsOfConsumption.ItemsSource = recordsOfConsumptionList_;
        recordsOfConsumptionList.Clear();
        recordsOfConsumptionList = recordsOfConsumptionList_;
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Accepts the history either as a JSON array or as a string holding one. Example: the string
    /// "[]" gives an empty array (empty state), "abc" gives null; null tokens, objects and numbers
    /// give null too.
    /// </summary>
    internal static JArray? ParseConsumptionHistory(JToken? history) =>
        history switch
        {
            JArray records => records,
            { Type: JTokenType.String } => TryParseHistoryString(history.Value<string>()!),
            _ => null
        };

    /// <summary>
    /// Parse errors become null; JArray.Parse on non-array JSON also raises a JsonException
    /// subtype, so that returns null as well.
    /// </summary>
    private static JArray? TryParseHistoryString(string value)
    {
        try
        {
            return JArray.Parse(value);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Bumps the version so pending record or points loads are discarded, then shows only the
    /// profile panel.
    /// </summary>
    public void RadioButton1_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        ++consumptionRequestVersion;
        if (userId.Text == "")
        {
            FlushUserInfo();
        }
        userInfoMenu1.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Visible;
        visibilityMyPoints.Visibility = Visibility.Collapsed;
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Collapsed;
        visibilityInvoice.Visibility = Visibility.Collapsed;
        visibilityAboutUs.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Unlike the other section handlers it does not bump the version itself;
    /// initRecordsOfConsumption does, and the records panel becomes visible only after that load
    /// succeeds.
    /// </summary>
    public void RadioButton2_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        userInfoMenu2.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Collapsed;
        visibilityMyPoints.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Collapsed;
        visibilityInvoice.Visibility = Visibility.Collapsed;
        visibilityAboutUs.Visibility = Visibility.Collapsed;
        initRecordsOfConsumption();
    }

    /// <summary>
    /// Shows the list from which a consumption record is chosen for invoicing.
    /// </summary>
    private void RadioButton3_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        ++consumptionRequestVersion;
        userInfoMenu3.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Collapsed;
        visibilityMyPoints.Visibility = Visibility.Collapsed;
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Visible;
        visibilityInvoice.Visibility = Visibility.Collapsed;
        visibilityAboutUs.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Refreshes the version text each time the About section opens.
    /// </summary>
    public void RadioButton4_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        ++consumptionRequestVersion;
        userInfoMenu4.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Collapsed;
        visibilityMyPoints.Visibility = Visibility.Collapsed;
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Collapsed;
        visibilityInvoice.Visibility = Visibility.Collapsed;
        visibilityAboutUs.Visibility = Visibility.Visible;
        currentVersion.Text = APP.CurrentVersion;
    }

    /// <summary>
    /// Only a triple click reacts; marking it handled stops further handling of that click.
    /// </summary>
    private void CurrentVersion_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ClickCount != 3)
        {
            return;
        }

        e.Handled = true;
        string debugInfo =
            "appid: " + APP.AppId + Environment.NewLine +
            "df: " + APP.Df + Environment.NewLine +
            "osid: win" + Environment.NewLine +
            "version: " + APP.CurrentVersion;
        MessageBox.Show(debugInfo, "应用参数", MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>
    /// The oil purchase entry is shown only when vipstatus is "1", then points load.
    /// </summary>
    public void RadioButton5_Checked(object sender, System.Windows.RoutedEventArgs e)
    {
        ++consumptionRequestVersion;
        userInfoMenu5.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Collapsed;
        visibilityMyPoints.Visibility = Visibility.Visible;
        EmptyRecordsOfConsumption.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Collapsed;
        visibilityInvoice.Visibility = Visibility.Collapsed;
        visibilityAboutUs.Visibility = Visibility.Collapsed;
        if ("1" == UserInfo.GetSettingString("vipstatus"))
        {
            buyOil.Visibility = Visibility.Visible;
        }
        else
        {
            buyOil.Visibility = Visibility.Collapsed;
        }
        InitMyPointsData();
    }
    /// <summary>
    /// Takes the version without bumping it, since the calling handler already did; the checks
    /// after the await match initRecordsOfConsumption but test the points menu.
    /// </summary>
    private async void InitMyPointsData()
    {
        int requestVersion = consumptionRequestVersion;
        string requestUserId = UserInfo.GetSettingString("userid");
        if (UserInfo.GetSettingString("userid").Length > 0)
        {
            JObject? userPolicyInfo = await NewRequestApi.GetUserRight(new JObject());
            if (requestVersion != consumptionRequestVersion || userInfoMenu5.IsChecked != true ||
                requestUserId != UserInfo.GetSettingString("userid") || !IsVisible)
                return;
            // A null rights response shows zero for all three counters.
            if (userPolicyInfo == null)
            {
                totalPoints.Text = "0积分";
                monthPoints.Text = "0积分";
                oilPoints.Text = "0积分";
                return;
            }
            var numberdetail = (JArray)userPolicyInfo["numberdetail"];
            // Only entries whose sellgroup is "3" count, and a later matching entry overwrites an
            // earlier one. Example: remainingfree 10, remainingquantity 20, oil 5 gives total 35,
            // monthly 20, oil 5.
            for (int i = 0; i < numberdetail.Count; i++)
            {
                var item = (JObject)numberdetail[i];
                if (item["sellgroup"].ToString().Equals("3"))
                {
                    int points = PyeTools.GetInt(item["remainingfree"].ToString()) + PyeTools.GetInt(item["remainingquantity"].ToString()) + PyeTools.GetInt(item["oil"].ToString());
                    totalPoints.Text = points + "积分";
                    monthPoints.Text = PyeTools.GetInt(item["remainingquantity"].ToString()) + "积分";
                    oilPoints.Text = PyeTools.GetInt(item["oil"].ToString()) + "积分";
                }
            }
        }
        // Reached when no user id is stored or after the counters are filled, but not after a
        // stale or null response.
        getRecords.IsChecked = true;
    }

    /// <summary>
    /// The two point-record lists are mutually exclusive.
    /// </summary>
    private void GetRecords(object sender, System.Windows.RoutedEventArgs e)
    {
        addList.Visibility = Visibility.Visible;
        consumeList.Visibility = Visibility.Collapsed;
    }

    private void ConsumeRecords(object sender, System.Windows.RoutedEventArgs e)
    {
        addList.Visibility = Visibility.Collapsed;
        consumeList.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Closes this panel before opening the oil popup on the main window.
    /// </summary>
    private void BuyOil(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _mainWindow.CloseUserInfo();
        _mainWindow.ShowOilPopup();
    }

    private void CloseShowUserInfoPopup(object sender, System.Windows.RoutedEventArgs e)
    {
        _mainWindow.CloseUserInfo();
        ClearText();
    }

    private void LoginOut(object sender, System.Windows.RoutedEventArgs e)
    {
        _mainWindow.CloseUserInfo();
        _mainWindow.LoginOut(null, null);
    }

    /// <summary>
    /// Re-reads the guest flag first, so an account bound in the meantime hides the button and
    /// opens nothing.
    /// </summary>
    private void BindAccount(object sender, System.Windows.RoutedEventArgs e)
    {
        RefreshBindingState();
        if (UserInfo.GetSettingString("isGuest") != "1") return;
        _mainWindow.CloseVip();
        _mainWindow.CloseUserInfo();
        _mainWindow.ShowBindPopup();
    }

    /// <summary>
    /// Swaps the visible form and submit button between company and personal invoice.
    /// </summary>
    private void SelectedCompanyInvoice(object sender, System.Windows.RoutedEventArgs e)
    {
        companyInvoice.Visibility = Visibility.Visible;
        companyInvoiceButton.Visibility = Visibility.Visible;
        personInvoice.Visibility = Visibility.Collapsed;
        personInvoiceButton.Visibility = Visibility.Collapsed;
    }

    private void SelectedPersonInvoice(object sender, System.Windows.RoutedEventArgs e)
    {
        companyInvoice.Visibility = Visibility.Collapsed;
        companyInvoiceButton.Visibility = Visibility.Collapsed;
        personInvoice.Visibility = Visibility.Visible;
        personInvoiceButton.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// All eight company fields must be non-blank after trimming and the phone must have at least
    /// 10 characters; the values sent are the untrimmed texts.
    /// </summary>
    private async void CompanyInvoiceButton(object sender, System.Windows.RoutedEventArgs e)
    {
        if (companyName.Text.Trim().Length <= 0 || companyNumber.Text.Trim().Length <= 0 ||
            companyEmail.Text.Trim().Length <= 0 || componyPhoneNumber.Text.Trim().Length <= 0 ||
            enterprise_phone.Text.Trim().Length <= 0 || enterprise_address.Text.Trim().Length <= 0 ||
            open_bank.Text.Trim().Length <= 0 || bank_account.Text.Trim().Length <= 0)
        {
            MessageBox.Show("请将信息填写完整！", "");
            return;
        }

        if (componyPhoneNumber.Text.Trim().Length < 10)
        {
            MessageBox.Show("请输入正确的手机号！", "");
            return;
        }

        JObject companyInvoice = new JObject();
        companyInvoice.Add("header_type", "1");
        companyInvoice.Add("appname", APP.AppName);
        companyInvoice.Add("header_title", companyName.Text);
        companyInvoice.Add("tax_id", companyNumber.Text);
        companyInvoice.Add("enterprise_phone", enterprise_phone.Text);
        companyInvoice.Add("enterprise_address", enterprise_address.Text);
        companyInvoice.Add("open_bank", open_bank.Text);
        companyInvoice.Add("bank_account", bank_account.Text);
        companyInvoice.Add("id_card", "");
        companyInvoice.Add("email", companyEmail.Text);
        companyInvoice.Add("phone", componyPhoneNumber.Text);
        // Requires records loaded in this control; the trade number, bill id and fee come from the
        // record stored by PreInvoice.
        if (recordsOfConsumptionList.Count == 0)
        {
            MessageBox.Show("未消费，无法开票！", "");
            return;
        }

        companyInvoice.Add("out_trade_no", recordsOfConsumptionModle.tradeno);
        companyInvoice.Add("bill_id", recordsOfConsumptionModle.billid);
        companyInvoice.Add("fee", recordsOfConsumptionModle.fee);
        Invoice(companyInvoice);
    }

    /// <summary>
    /// Personal invoice uses header type "2", sends the company fields empty and puts personNumber
    /// in id_card.
    /// </summary>
    private async void PersonInvoiceButton(object sender, System.Windows.RoutedEventArgs e)
    {
        if (personName.Text.Trim().Length <= 0 || personNumber.Text.Trim().Length <= 0 ||
            personEmail.Text.Trim().Length <= 0 || personPhoneNumber.Text.Trim().Length <= 0)
        {
            MessageBox.Show("请将信息填写完整！", "");
            return;
        }

        if (personPhoneNumber.Text.Trim().Length < 10)
        {
            MessageBox.Show("请输入正确的手机号！", "");
            return;
        }

        JObject personInvoice = new JObject();
        personInvoice.Add("header_type", "2");
        personInvoice.Add("header_title", personName.Text);
        personInvoice.Add("tax_id", "");
        personInvoice.Add("enterprise_phone", "");
        personInvoice.Add("enterprise_address", "");
        personInvoice.Add("open_bank", "");
        personInvoice.Add("bank_account", "");
        personInvoice.Add("id_card", personNumber.Text);

        personInvoice.Add("email", personEmail.Text);
        personInvoice.Add("phone", personPhoneNumber.Text);

        personInvoice.Add("appname", APP.AppName);
        if (recordsOfConsumptionList.Count == 0)
        {
            MessageBox.Show("未消费过，无法开票！", "");
            return;
        }

        personInvoice.Add("out_trade_no", recordsOfConsumptionModle.tradeno);
        personInvoice.Add("bill_id", recordsOfConsumptionModle.billid);
        personInvoice.Add("fee", recordsOfConsumptionModle.fee);

        Invoice(personInvoice);
    }

    /// <summary>
    /// Shows a toast, then treats only a descinfo of exactly "success" as success; any other
    /// descinfo text is shown to the user as the error.
    /// </summary>
    private async void Invoice(JObject param)
    {
        HandyControl.Controls.Growl.Info("处理中，请稍后...", "");
        JObject resultData = await RequestApi.ApplyInvoice(param);
        if (resultData["descinfo"].ToString() == "success")
        {
            MessageBox.Show("发票创建成功，工作人员会在七个工作日内为您处理，请注意邮箱查收！", "");
            ClearText();
            _mainWindow.CloseUserInfo();
        }
        else
        {
            MessageBox.Show(resultData["descinfo"].ToString(), "");
        }
    }

    /// <summary>
    /// Empties both the company and personal invoice forms.
    /// </summary>
    public void ClearText()
    {
        companyName.Text = string.Empty;
        companyNumber.Text = string.Empty;
        enterprise_phone.Text = string.Empty;
        enterprise_address.Text = string.Empty;
        open_bank.Text = string.Empty;
        bank_account.Text = string.Empty;
        companyEmail.Text = string.Empty;
        componyPhoneNumber.Text = string.Empty;
        personName.Text = string.Empty;
        personNumber.Text = string.Empty;
        personEmail.Text = string.Empty;
        personPhoneNumber.Text = string.Empty;
    }

    private void copyUserId(object sender, System.Windows.RoutedEventArgs e)
    {
        Clipboard.SetDataObject(userId.Text);
    }

    /// <summary>
    /// FlushUserInfo is async void and not awaited, so the refresh runs alongside a lock-out of the
    /// button. Example: with 5 seconds the label reads 4s, 3s, 2s, 1s, 0s, one second each, then
    /// the original text returns.
    /// </summary>
    private async void FlushVipInfo(object sender, System.Windows.RoutedEventArgs e)
    {
        int countdownSeconds = 5;

        flushVip.IsEnabled = false;
        FlushUserInfo();

        for (int i = countdownSeconds - 1; i >= 0; i--)
        {
            flushVip.Content = i + "s";
            await Task.Delay(TimeSpan.FromSeconds(1));
        }

        flushVip.Content = "刷新会员";
        flushVip.IsEnabled = true;
    }

    /// <summary>
    /// Writes userid, vipendtime and vipstatus from the rights response into settings; with no user
    /// id or a null response it still redraws from the existing settings and notifies the main
    /// window.
    /// </summary>
    public async void FlushUserInfo()
    {
        if (UserInfo.GetSettingString("userid").Length > 0)
        {
            JObject? resultDatas = await NewRequestApi.GetUserRight(new JObject());
            if (resultDatas != null)
            {
                UserInfo.UpdateSettingString("userid", resultDatas["userid"].ToString());
                UserInfo.UpdateSettingString("vipendtime", resultDatas["vipendtime"].ToString());
                UserInfo.UpdateSettingString("vipstatus", resultDatas["vipstatus"].ToString());
            }
        }

        initUserInfo();
        _mainWindow.ChangeLoginStatus();
    }

    /// <summary>
    /// Opened from an element whose DataContext is a record: switches to the invoice form and
    /// stores that record; the as cast leaves null when the DataContext is not a record.
    /// </summary>
    private void PreInvoice(object sender, System.Windows.RoutedEventArgs e)
    {
        userInfoMenu3.IsChecked = true;
        visibilityMyInfo.Visibility = Visibility.Collapsed;
        visibilityRecordsOfConsumption.Visibility = Visibility.Collapsed;
        chooseOneOfTheConsumptionRecords.Visibility = Visibility.Collapsed;
        visibilityInvoice.Visibility = Visibility.Visible;
        visibilityAboutUs.Visibility = Visibility.Collapsed;

        RecordsOfConsumptionModle recordsOfConsumptionModle2 =
            (sender as System.Windows.FrameworkElement)!.DataContext as RecordsOfConsumptionModle;
        recordsOfConsumptionModle = recordsOfConsumptionModle2;
    }

    /// <summary>
    /// Going back to the records section reloads them through RadioButton2_Checked.
    /// </summary>
    private void OneOfTheConsumptionRecordsForInvoice(object sender, System.Windows.RoutedEventArgs e)
    {
        RadioButton2_Checked(null, null);
    }
}
