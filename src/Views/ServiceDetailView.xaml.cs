using System.Windows.Controls;

namespace BrareMex.App.Views
{
    /// <summary>The detail panel of the selected service; its DataContext is the list's ServiceViewModel.</summary>
    public partial class ServiceDetailView : UserControl
    {
        public ServiceDetailView()
        {
            InitializeComponent();
        }
    }
}
