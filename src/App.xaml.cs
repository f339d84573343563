/*
 * At startup, passes the first command-line argument, or an empty string when there is none, to
 * APP.SetMarket, then creates and saves a machine ID if none is stored yet.
 */
using System.Windows;
using soldavik.Common;
using soldavik.Utils;

namespace soldavik
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            APP.SetMarket(e.Args.Length > 0 ? e.Args[0] : "");
            if (UserInfo.GetSettingString("machineId") == "")
            {
                APP.MachineId = MachineIdUtil.getMNum();
                UserInfo.UpdateSettingString("machineId", APP.MachineId);
            }
        }
    }
}
