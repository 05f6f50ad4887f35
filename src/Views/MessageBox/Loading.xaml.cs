using System.Windows.Controls;

namespace BrareMex.App.Views.MessageBox
{
    /// <summary>Covers a list while it loads.</summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            InitializeComponent();
        }
    }
}
