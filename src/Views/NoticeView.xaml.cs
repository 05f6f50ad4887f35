/*
 * Notice list backed by a NoticeViewModel set as DataContext. On Loaded the view model gets the
 * RichText control and loads page 1 with 20 items. Clicking an item toggles its selection, and
 * scrolling to the bottom asks the view model for more.
 */
using Telsavex.Core.Services;
using BrareMex.App.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareMex.App.Views
{
    public partial class NoticeView : UserControl
    {
        private readonly NoticeViewModel _noticeViewModel;

        public NoticeView()
        {
            InitializeComponent();

            _noticeViewModel = new NoticeViewModel();
            this.DataContext = _noticeViewModel;

            this.Loaded += async (_, __) =>
            {
                // The rich text control is handed over before the first load starts.
                _noticeViewModel.RichTextBox = RichText;
                await _noticeViewModel.LoadNotices(1, 20);
            };
        }

        private void OnNoticeClick(object sender, MouseButtonEventArgs e)
        {
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                var fe = sender as FrameworkElement;
                var item = fe?.DataContext as NoticeItemModel;
                var noticeNo = item?.No;
                if (noticeNo != null)
                {
                    // Clicking the notice that is already selected passes null, which deselects
                    // it.
                    _noticeViewModel.SelectedNotice((noticeNo == _noticeViewModel.NoticeNo ? null : noticeNo), false);
                }
            }
            e.Handled = true;
        }

        private async void ScrollService_Change(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events caused by content or viewport size changes are skipped, so only actual
            // scrolling can trigger paging.
            if (e.ExtentHeightChange != 0 || e.ViewportHeightChange != 0)
                return;

            var sv = sender as ScrollViewer;
            if (sv == null)
                return;

            // This avoids dividing by zero when the content fits without scrolling.
            if (sv.ScrollableHeight == 0)
                return;

            // A ratio of 1.0 means the bottom is reached, for example offset 300 of scrollable
            // 300. IsMoreLoading blocks overlapping loads from repeated events at the bottom.
            if (sv.VerticalOffset / sv.ScrollableHeight >= 1.0 && !_noticeViewModel.IsMoreLoading)
            {
                await _noticeViewModel.LoadNoticesMore();
            }
        }
    }
}
