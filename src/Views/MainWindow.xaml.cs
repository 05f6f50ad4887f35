/*
 * Main window that hosts pages in ContentArea. It starts with the service entry page from
 * PageFactory and creates a MainViewModel with a DialogService when it loads. It shows the user id
 * stored in App.State at login. Alt key combinations are caught process-wide through InputManager
 * and passed to the view model as hot keys. NavigateToPage records the current page in App.State
 * and slides it in, and ShowDim uses the same counter scheme as the login window.
 */
using Telsavex.Core.Animations;
using Telsavex.Core.Ipc;
using Telsavex.Core.UiActions;
using Telsavex.Core.UiActions.Payloads;
using Telsavex.Core.Utils;
using BrareMex.App.Navigation;
using BrareMex.App.Services;
using BrareMex.App.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrareMex.App.Views
{
    public partial class MainWindow : Window
    {
        private MainViewModel? _viewModel;

        private int _dimCount = 0;

        public MainWindow()
        {
            InitializeComponent();

            ContentArea.Content = PageFactory.CreateServiceEntry();

            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The view model is created on Loaded, so DataContext is null before then and
            // OnPreProcessInput ignores keys until it exists.
            _viewModel = new MainViewModel(new DialogService());
            DataContext = _viewModel;

            SubId.Text = App.State.CurrentUserId;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // The hook is added once the window source exists. PreProcessInput sees input for the
            // whole application, so the handler filters it down.
            InputManager.Current.PreProcessInput += OnPreProcessInput;
        }

        private void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // Only preview key-down events with Alt held go on, and only while this window is
            // active and its view model is set.
            if (e.StagingItem.Input is not KeyEventArgs ke)
                return;

            if (ke.RoutedEvent != Keyboard.PreviewKeyDownEvent)
                return;

            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.Alt)
                return;

            if (!IsActive)
                return;

            if (DataContext is not MainViewModel vm)
                return;

            // While Alt is held, WPF reports Key.System and puts the actual key in SystemKey; for
            // example, Alt+S arrives as Key.System with SystemKey S.
            Key key = ke.Key == Key.System ? ke.SystemKey : ke.Key;

            // The key is marked handled only when the view model accepts it, so other Alt
            // combinations are processed normally.
            if (vm.TryHandleHotKey(key))
                ke.Handled = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        public async Task NavigateToPage(UserControl page, bool isBackward = false)
        {
            // CurrentPage already points at the new page while the transition animation is still
            // running.
            App.State.CurrentPage = page;
            await PageTransitionHelper.SlideTransitionAsync(ContentArea, page, isBackward);
        }

        public void ShowDim(bool show)
        {
            if (show)
                _dimCount++;
            else
                _dimCount = Math.Max(0, _dimCount - 1);

            DimLayer.Visibility = _dimCount > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void FocusOut(object sender, MouseButtonEventArgs e)
        {
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
        }
    }
}
