/*
 * Code-behind for the membership-benefits control; its close handler calls CloseVipRight on
 * MainWindow.Instance, so that instance must exist first.
 */
using System.Windows;
using System.Windows.Controls;

namespace soldavik.UserComponent
{
    /// <summary>
    /// VipRightView.xaml 的交互逻辑：会员权益
    /// </summary>
    public partial class VipRightView : UserControl
    {
        public VipRightView()
        {
            InitializeComponent();
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.CloseVipRight();
        }
    }
}
