/*
 * Shows text templates from a CommonViewModel. Clicking one sends its content through
 * Delegate_Text.Send, and then, like the close button, asks the main window to close this popup.
 */
using soldavik.Common;
using soldavik.Models;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace soldavik.Views
{
    /// <summary>
    /// SampleTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class SampleTemplate : UserControl
    {
        private MainWindow _mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(window => window is MainWindow) as MainWindow;

        public SampleTemplate()
        {
            InitializeComponent();
            DataContext = new CommonViewModel();
        }

     

        private void ChooseTemplate(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TemplateModel templateModel = (sender as FrameworkElement).DataContext as TemplateModel;

            // The content is published before closing, so listeners receive it while the popup is
            // still open.
            Delegate_Text.Send = templateModel.content;
            _mainWindow.CloseSampleTemplate();
        }

        private void CloseTemplatePopup(object sender, RoutedEventArgs e)
        {
            _mainWindow.CloseSampleTemplate();
        }
    }
}
