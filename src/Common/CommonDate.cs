/*
 * Declares the partial class CommonDate with a parameterless constructor that does no work.
 */
using System.Windows;
using System.Windows.Controls;

namespace soldavik.Common
{
    public partial class CommonDate
    {
        public CommonDate()
        {

        }
    }
}
