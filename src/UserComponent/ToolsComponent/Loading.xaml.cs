/*
 * A user control whose one method replaces the text shown in its tb_text block.
 */
using System.Windows;
using System.Windows.Controls;

namespace soldavik.UserComponent.ToolsComponent
{
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }

        public void LoadingText(string text) { 
            tb_text.Text = text;
        }
    }
}
