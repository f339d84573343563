/*
 * Code-behind for the rights popup; its close button asks the application's open MainWindow to
 * hide the popup.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using soldavik.Utils;

namespace soldavik.UserComponent;

public partial class RightsPopup : UserControl
{
    /// <summary>
    /// Looked up once, when the control is created, by scanning the application's open windows.
    /// </summary>
    private readonly MainWindow? _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

    public RightsPopup()
    {
        InitializeComponent();
    }
    
    private void CloseRightsPopup(object sender, RoutedEventArgs e)
    {
        _mainWindow!.CloseRightsPopup();
    }
}
