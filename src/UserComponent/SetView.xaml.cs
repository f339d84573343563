/*
 * Settings panel code-behind that reads saved highlight colors and three on/off switches from
 * UserInfo each time the control loads, and writes every change back under the same keys. Picking
 * a pause or polyphone color also updates the swatch and asks MainWindow to recolor. Another
 * handler asks the server for the newest version and either hands it to MainWindow's update prompt
 * or reports that nothing is newer. A last handler opens the product site in the default handler.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json.Linq;
using soldavik.Api;
using soldavik.Common;
using soldavik.Utils;
using ColorDialog = System.Windows.Forms.ColorDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace soldavik.UserComponent;

public partial class SetView : UserControl
{
    /// <summary>
    /// Looked up once, at construction, among the application's open windows.
    /// </summary>
    private readonly MainWindow? _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

    public SetView()
    {
        InitializeComponent();
        // Settings are applied on Loaded rather than in the constructor, so they are read again
        // whenever the control is loaded into the visual tree.
        Loaded += SetView_Loaded;
        currentVersion.Text = APP.CurrentVersion;
        softName.Text       = APP.AppName;
        webSite.Text        = "www.voiceover-app.example";
    }

    private void SetView_Loaded(object sender, RoutedEventArgs e)
    {
        // Colors are stored as the string form of a SolidColorBrush, such as #FF00FF00, which
        // BrushConverter parses back; a missing or empty value keeps the background set in XAML.
        string? pauseColor      = UserInfo.GetSettingString("PauseColor");
        string? polyphoneColor  = UserInfo.GetSettingString("PolyphoneColor");
        string? readAloudColor  = UserInfo.GetSettingString("ReadAloudColor");
        if (pauseColor is not null && pauseColor != "")
        {
            this.pauseColor.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(pauseColor)!;
        }
        if (polyphoneColor is not null && polyphoneColor != "")
        {
            this.polyphoneColor.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(polyphoneColor)!;
        }
        if (readAloudColor is not null && readAloudColor != "")
        {
            this.readAloudColor.Background = (SolidColorBrush)new BrushConverter().ConvertFrom(readAloudColor)!;
        }
        
        // Each switch is stored as "True" or "False" by its toggle handler; a missing or empty
        // value turns the switch on, while any other text leaves the XAML default untouched.
        string? pauseSwitch = UserInfo.GetSettingString("PauseSwitch");
        if (pauseSwitch is not null && pauseSwitch != "")
        {
            if (pauseSwitch == "True")
            {
                this.pauseSwitch.IsChecked = true;
            }
            else if (pauseSwitch == "False")
            {
                this.pauseSwitch.IsChecked = false;
            }
        }
        else
        {
            this.pauseSwitch.IsChecked = true;
        }

        string? polyphoneSwitch = UserInfo.GetSettingString("PolyphoneSwitch");
        if (polyphoneSwitch is not null && polyphoneSwitch != "")
        {
            if (polyphoneSwitch == "True")
            {
                this.polyphoneSwitch.IsChecked = true;
            }
            else if (polyphoneSwitch == "False")
            {
                this.polyphoneSwitch.IsChecked = false;
            }
        }
        else
        {
            this.polyphoneSwitch.IsChecked = true;
        }

        string? readAloudSwitch = UserInfo.GetSettingString("ReadAloudSwitch");
        if (readAloudSwitch is not null && readAloudSwitch != "")
        {
            if (readAloudSwitch == "True")
            {
                this.readAloudSwitch.IsChecked = true;
            }
            else if (readAloudSwitch == "False")
            {
                this.readAloudSwitch.IsChecked = false;
            }
        }
        else
        {
            this.readAloudSwitch.IsChecked = true;
        }
    }

    private void CloseSetPopup(object sender, RoutedEventArgs e)
    {
        _mainWindow!.CloseSetPopup();
    }
    
    // 设置
    private void pauseColor_Select(object sender, MouseButtonEventArgs e)
    {
        // The WinForms dialog yields a System.Drawing color whose A, R, G and B bytes are copied
        // into a WPF brush, which is shown in the swatch, saved in its string form, and then
        // MainWindow is asked to recolor.
        ColorDialog colorDialog = new ColorDialog();
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            var solid = new System.Drawing.SolidBrush(colorDialog.Color);
            var b = new SolidColorBrush(Color.FromArgb(solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B));
            pauseColor.Background = b;
            UserInfo.UpdateSettingString("PauseColor", b.ToString());
            _mainWindow!.ChangeColor();
        }
    }
    
    private void polyphoneColor_Select(object sender, MouseButtonEventArgs e)
    {
        ColorDialog colorDialog = new ColorDialog();
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            var solid = new System.Drawing.SolidBrush(colorDialog.Color);
            var b = new SolidColorBrush(Color.FromArgb(solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B));
            polyphoneColor.Background = b;
            UserInfo.UpdateSettingString("PolyphoneColor", b.ToString());
            _mainWindow!.ChangeColor();
        }
    }
    
    private void ReadAloudColor_Select(object sender, MouseButtonEventArgs e)
    {
        ColorDialog colorDialog = new ColorDialog();
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            var solid = new System.Drawing.SolidBrush(colorDialog.Color);
            var b = new SolidColorBrush(Color.FromArgb(solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B));
            // Only the swatch and the saved setting change here; MainWindow.ChangeColor is not
            // called.
            readAloudColor.Background = b;
            UserInfo.UpdateSettingString("ReadAloudColor", b.ToString());
        }
    }
    
    private void PauseSwitch(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so this saves "True" or "False" as SetView_Loaded expects;
        // a null state would save an empty string, which loads as on.
        UserInfo.UpdateSettingString("PauseSwitch", (pauseSwitch.IsChecked).ToString()!);
    }
    
    private void PolyphoneSwitch(object sender, RoutedEventArgs e)
    {
        UserInfo.UpdateSettingString("PolyphoneSwitch", (polyphoneSwitch.IsChecked).ToString()!);
    }
    
    private void ReadAloudSwitch(object sender, RoutedEventArgs e)
    {
        UserInfo.UpdateSettingString("ReadAloudSwitch", (readAloudSwitch.IsChecked).ToString()!);
    }

    private async void UpdateSoft(object sender, RoutedEventArgs e)
    {
        // The reply is used only when its status is "0"; newversioncode carries the version and a
        // mandatory flag joined by a pipe.
        JObject grayControl = await RequestApi.GrayControl(null);
        if (grayControl != null && grayControl["status"]!.ToString() == "0")
        {
            string newVersionCode = grayControl["newversioncode"]!.ToString();
            // For example "2.1.0|1" gives latestVersion "2.1.0" and mandatory "1"; Version
            // compares component by component, so a local 2.0.5 is lower and the update prompt
            // appears.
            string latestVersion  = newVersionCode.Split('|')[0];
            string mandatory      = newVersionCode.Split('|')[1];
            Version newVersion    = new Version(latestVersion);
            Version localVersion  = new Version(APP.CurrentVersion);
            if (localVersion < newVersion)
            {
                _mainWindow!.ShowUpdate(latestVersion, mandatory);
            }
            else
            {
                MessageBox.Show("已是最新版本！");
            }

            // The code is saved whether or not an update was offered.
            UserInfo.UpdateSettingString("newversioncode", newVersionCode);
        }
    }
    
    private void GotoWebSite(object sender, MouseButtonEventArgs e)
    {
        try
        {
            // UseShellExecute lets the shell open the address with its default handler; any launch
            // failure is swallowed, so the click then does nothing.
            System.Diagnostics.Process.Start(new ProcessStartInfo("www.voiceover-app.example") { UseShellExecute = true });
        }
        catch (Exception)
        {
        }
    }
}
