/*
 * Service list backed by a ServiceViewModel that has a DialogService. Its event subscription lasts
 * from Loaded to Unloaded, and the first page of 20 loads on Loaded. Clicking an in-use item
 * toggles its selection, and scrolling to the bottom loads more.
 */
using Telsavex.Core.Ipc;
using Telsavex.Core.Services;
using BrareMex.App.Services;
using BrareMex.App.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareMex.App.Views
{
    public partial class ServiceView : UserControl
    {
        private readonly ServiceViewModel _serviceViewModel;

        public ServiceView()
        {
            InitializeComponent();

            _serviceViewModel = new ServiceViewModel(new DialogService());
            this.DataContext = _serviceViewModel;

            this.Loaded += async (_, __) =>
            {
                // Events are subscribed before the first page of 20 loads. Unloaded
                // unsubscribes, so each Loaded/Unloaded pair stays balanced even when the view
                // is left while the page is still loading.
                _serviceViewModel.SubscribeEvents();
                await _serviceViewModel.LoadServices(1, 20, true);
            };
            this.Unloaded += (_, __) =>
            {
                _serviceViewModel.UnSubscribeEvents();
            };
        }

        private async void OnServiceClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                var fe = sender as FrameworkElement;
                var item = fe?.DataContext as ServiceItemModel;
                var subId = item?.SubId;
                if (subId != null)
                {
                    // Items that are not in use are ignored. Because this returns before e.Handled
                    // is set, the click stays unhandled.
                    if (!item.IsUsed)
                        return;

                    // Clicking the service that is already selected passes null, which deselects
                    // it.
                    await _serviceViewModel.SelectedService((subId == _serviceViewModel.SubId) ? null : subId, false);
                }
            }
            e.Handled = true;
        }

        private async void ScrollService_Change(object sender, ScrollChangedEventArgs e)
        {
            // Only plain scrolling counts here; size changes of the content or viewport do not.
            if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0)
                return;

            var sv = sender as ScrollViewer;
            if (sv == null)
                return;

            // This avoids dividing by zero when everything fits.
            if (sv.ScrollableHeight == 0)
                return;

            // The next page loads at the very bottom only, and only while no earlier load is still
            // running.
            if (sv.VerticalOffset / sv.ScrollableHeight >= 1.0 && !_serviceViewModel.IsMoreLoading)
            {
                await _serviceViewModel.LoadServicesMore();
            }
        }
    }
}
