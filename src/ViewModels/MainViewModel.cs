/*
 * Turns hotkeys and commands that arrive over a named pipe into VPN connect or disconnect actions
 * on whichever service page the main window is showing. When no shown page matches a pipe connect
 * command, it looks the service up through the API and connects through the shared VpnConnection
 * instead. The connect and disconnect keys come from saved settings and are kept current by the
 * settings-changed event. Logout clears the stored login fields, disposes app state, disconnects
 * and opens the login window. A second view model loads paged notice lists and renders a chosen
 * notice's HTML into a RichTextBox that the view supplies.
 */
using Telsavex.Core.API;
using Telsavex.Core.API.ApiModels;
using Telsavex.Core.Constants;
using Telsavex.Core.Ipc;
using Telsavex.Core.Models;
using Telsavex.Core.Security;
using Telsavex.Core.Services;
using Telsavex.Core.UiActions;
using Telsavex.Core.Utils;
using BrareMex.App.Constants;
using BrareMex.App.Navigation;
using BrareMex.App.Services.Interface;
using BrareMex.App.Views;
using BrareMex.App.Views.MessageBox;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace BrareMex.App.ViewModels
{
    /// <summary>
    /// Owns the hotkey bindings, the pipe command handler and logout for the main window, and
    /// reaches the active page by inspecting MainWindow.ContentArea.Content rather than holding
    /// page references.
    /// </summary>
    public class MainViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// Used only by the pipe connect fallback, to look up a service by SubId when no shown page
        /// handles the command.
        /// </summary>
        private ServiceClient _serviceClient;
        private readonly IDialogService _dialogService;
        private bool _isRightDrawerOpen;
        public ICommand LogoutCommand { get; }
        public string ConnectKey { get; set; }
        public string DisconnectKey { get; set; }
        public bool IsRightDrawerOpen { get => _isRightDrawerOpen; set => SetProperty(ref _isRightDrawerOpen, value); }

        public MainViewModel(IDialogService dialogService)
        {

            _serviceClient = new ServiceClient();
            _dialogService = dialogService;
            LogoutCommand = new RelayCommand(async _ => await Logout());

            // The keys are read once here; after that, OnSettingsChangedHandler replaces them
            // whenever SecureSettings raises its change event.
            var settings = SecureSettings.Load();
            ConnectKey = settings.ConnectKey;
            DisconnectKey = settings.DisconnectKey;

            SecureSettings.OnSettingsChanged += OnSettingsChangedHandler;

            // IPC서버 생성
            var cmdPipe = new CommandPipeServer();
            cmdPipe.Start("BrareMexCommandPipe", "BrareMex");
            cmdPipe.TxtCommandReceive();
            cmdPipe.ReceiveCommand += OnReceiveCommand;
        }

        /// <summary>
        /// The connect key is checked first, so if both settings name the same key, only connect
        /// runs. A true result tells the caller that the key was consumed.
        /// </summary>
        public bool TryHandleHotKey(Key key)
        {
            // 메인창에서 키눌렀을 때 (서비스창이 열려있는지)
            // 서비스창(서비스디테일)에서 키눌렀을 때
            if (StringUtils.IsMatchKey(ConnectKey, key))
            {
                OnConnectKeyPressed(this, EventArgs.Empty);
                return true;
            }

            if (StringUtils.IsMatchKey(DisconnectKey, key))
            {
                OnDisconnectKeyPressed(this, EventArgs.Empty);
                return true;
            }

            return false;
        }
        /// <summary>
        /// Overwrites both keys from the new storage, so the next call to TryHandleHotKey compares
        /// against the updated values.
        /// </summary>
        private void OnSettingsChangedHandler(SecureStorage s)
        {
            ConnectKey = s.ConnectKey;
            DisconnectKey = s.DisconnectKey;
        }

        /// <summary>
        /// Runs through Dispatcher.Invoke, which blocks the caller until the UI work finishes. The
        /// detail page always connects. The list page connects only when it has a non-blank SubId.
        /// Any other content does nothing.
        /// </summary>
        private void OnConnectKeyPressed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (Application.Current.MainWindow is not MainWindow mainWindow)
                    return;

                switch (mainWindow.ContentArea.Content)
                {
                    case ServiceDetailView detailView when detailView.DataContext is ServiceViewModel vm2:
                        // 서비스 상세페이지일 때
                        vm2.ConnectCommand.Execute(null);
                        // Gives focus back to the main window once the connect command has been
                        // issued.
                        mainWindow.Focus();
                        break;

                    case ServiceView serviceView when serviceView.DataContext is ServiceViewModel vm1:
                        // 메인 페이지일 때
                        if (string.IsNullOrWhiteSpace(vm1.SubId))
                            break;

                        vm1.ConnectCommand.Execute(null);
                        mainWindow.Focus();
                        break;
                }
            });
        }

        /// <summary>
        /// Uses InvokeAsync with an async lambda because the default branch awaits the disconnect.
        /// The caller does not wait for the result.
        /// </summary>
        private void OnDisconnectKeyPressed(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {

                if (Application.Current.MainWindow is not MainWindow mainWindow)
                    return;

                switch (mainWindow.ContentArea.Content)
                {
                    // The list page disconnects through its own command only when the live
                    // session's SubId equals the page's SubId. A list page showing a different
                    // SubId falls through to the default branch.
                    case ServiceView serviceView when serviceView.DataContext is ServiceViewModel vm1
                                                      && string.Equals(VpnConnection.Instance.Session.SubId, vm1.SubId):
                        vm1.DisconnectCommand.Execute(null);
                        break;
                    // The detail page disconnects through its own command without comparing
                    // SubIds.
                    case ServiceDetailView detailView when detailView.DataContext is ServiceViewModel vm2:
                        vm2.DisconnectCommand.Execute(null);
                        break;

                    // Reached for any other content, or for a list page whose SubId differs from
                    // the session. It disconnects whatever connection is active and refreshes the
                    // list page if one is showing.
                    default:
                        if (VpnConnection.Instance != null && VpnConnection.Instance.IsConnected)
                        {
                            ServiceViewModel? vm = null;
                            if (mainWindow.ContentArea.Content is ServiceView listView && listView.DataContext is ServiceViewModel listViewModel)
                                vm = listViewModel;
                            // The progress box is shown before the disconnect and closed after it,
                            // whether the disconnect reported success or not. The list refresh
                            // needs a true result.
                            var disConnectBox = _dialogService.DisConnectingBox();
                            // The disconnect runs on the thread pool, so the UI thread stays free
                            // while it is awaited.
                            var result = await Task.Run(async () => await VpnConnection.Instance!.DisconnectAsync());
                            
                            if (vm != null && result)
                                vm.RefreshCommand.Execute(null);

                            disConnectBox?.Close_Box();
                        }
                        break;
                }

            });
        }

        /// <summary>
        /// Handles commands from the pipe server. Only "connect" and "disconnect" act; any other
        /// Cmd is ignored. The catch covers only what throws on this call path, because the
        /// Task.Run bodies are not awaited and their exceptions never reach it.
        /// </summary>
        private void OnReceiveCommand(object? sender, CommandModel cmd)
        {
            try
            {
                switch (cmd.Cmd)
                {
                    case "connect":
                        // Set inside the dispatcher lambda and read later in the same lambda, so
                        // the fallback knows whether a shown page took the command.
                        bool isProcessed = false;
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (Application.Current.MainWindow is not MainWindow mainWindow)
                                return;

                            switch (mainWindow.ContentArea.Content)
                            {
                                case ServiceDetailView detailView when detailView.DataContext is ServiceViewModel vm1:
                                    // A blank SubId in the command means "whatever service is
                                    // shown". Otherwise the shown service, if any, must match
                                    // exactly; with none shown the fallback below takes it.
                                    if (string.Equals(vm1.Service?.SubId, cmd.SubId) || string.IsNullOrWhiteSpace(cmd.SubId))
                                    {
                                        // A protocol is selected before connecting only when the
                                        // command names one. An EMPTY protocol keeps the page's
                                        // current choice.
                                        if (!VPNProtocol.EMPTY.Equals(cmd.Protocol))
                                            vm1.SelectProtocolCommand.Execute(cmd.Protocol.ToString());
                                        vm1.ConnectCommand.Execute(null);
                                        isProcessed = true;
                                    }
                                    break;
                                // Follows the same rule as the detail page: the SubId must match,
                                // or the command must leave SubId blank.
                                case ServiceView serviceView when serviceView.DataContext is ServiceViewModel vm2:
                                    // 메인 페이지일 때
                                    if (string.Equals(vm2.Service?.SubId, cmd.SubId) || string.IsNullOrWhiteSpace(cmd.SubId))
                                    {
                                        if (!VPNProtocol.EMPTY.Equals(cmd.Protocol))
                                            vm2.SelectProtocolCommand.Execute(cmd.Protocol.ToString());
                                        vm2.ConnectCommand.Execute(null);
                                        isProcessed = true;
                                    }
                                    break;
                            }

                            // Fallback for a command that no shown page handled. For example, a
                            // command for SubId "A" while the detail page shows "B" lands here. It
                            // acts only when the command carries both a SubId and a non-EMPTY
                            // protocol; otherwise the command is dropped.
                            if (!isProcessed && !string.IsNullOrEmpty(cmd.SubId))
                            {
                                if (!VPNProtocol.EMPTY.Equals(cmd.Protocol))
                                {
                                    // Started without awaiting, so the API calls run off the UI
                                    // thread and the Dispatcher.Invoke returns at once.
                                    _ = Task.Run(async () =>
                                    {
                                        var settings = SecureSettings.Load();
                                        Service? service = null;
                                        // A "main" member searches only the first page of 100
                                        // services, so a SubId outside those 100 is not found and
                                        // nothing connects. Any other member type connects only
                                        // when the SubId equals the current user id.
                                        if(settings.MemberType.Equals("main"))
                                        {
                                            var services = await _serviceClient.FetchServices(1, 100);
                                            service = services?.Data.FirstOrDefault(x => x.SubId == cmd.SubId);
                                        }
                                        else
                                        {
                                            if (App.State.CurrentUserId.Equals(cmd.SubId))
                                            {
                                                var serviceDetail = await _serviceClient.GetServiceDetail(cmd.SubId);
                                                service = serviceDetail?.Data;
                                            }
                                        }

                                        // Connects only when a service was found and its
                                        // ServiceEndedYn is "N", compared without regard to case.
                                        if (service != null && service.ServiceEndedYn.Equals("N", StringComparison.OrdinalIgnoreCase))
                                        {
                                            // An SrvType that does not parse as SrvTypeCode,
                                            // ignoring case, falls back to Static.
                                            if (!Enum.TryParse<SrvTypeCode>(service.SrvType, true, out var srvType))
                                                srvType = SrvTypeCode.Static;
                                            await Task.Run(async () => await VpnConnection.Instance.ConnectAsync(cmd.Protocol, service.SubId, srvType));
                                        }
                                    });
                                }
                            }
                        });
                        break;

                    case "disconnect":
                        // Disconnects whatever connection is active without looking at the shown
                        // page, and no page refresh follows.
                        _ = Task.Run(async () => await VpnConnection.Instance?.DisconnectAsync());
                        break;
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"OnReceiveCommand Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Does nothing unless the user confirms and the main window is a MainWindow. The stored
        /// login fields are cleared and App.State is disposed before the disconnect, and the login
        /// window is opened last. Any exception is logged and the remaining steps are skipped.
        /// </summary>
        private async Task Logout()
        {
            try
            {
                if (!_dialogService.ShowConfirm(AppConstants.PopupMessages.LogoutConfirm))
                    return;

                if (Application.Current.MainWindow is MainWindow mainWindow)
                {
                    // Only login-related fields are reset. Other stored settings, such as the
                    // hotkeys, stay as they were.
                    SecureSettings.Update(s =>
                    {
                        s.AccessToken = string.Empty;
                        s.RefreshToken = string.Empty;
                        s.IsAutoLogin = false;
                        s.AutoLoginId = string.Empty;
                        s.UserId = string.Empty;
                        s.IsRememberId = false;
                        s.MemberType = string.Empty;
                    });

                    App.State.Dispose();

                    //로그아웃시 접속중인 모든 접속 끊는다
                    if (VpnConnection.Instance != null)
                        await VpnConnection.Instance.DisconnectAsync();

                    // 로그인 윈도우를 STA 스레드에서 생성/표시
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        PageFactory.CreateLoginWindow();
                    });
                }
            }
            catch (Exception ex)
            {
                Telsavex.Core.Utils.LogManager.Instance.Log($"Logout Error {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Holds the notice list and the selected notice. LoadNotices replaces the list,
    /// LoadNoticesMore appends the next page, and SelectedNotice with LoadNotice fetch one notice
    /// and render its HTML into RichTextBox.
    /// </summary>
    public class NoticeViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private readonly NoticeClient _noticeClient;
        private bool _isLoading;
        private bool _isMoreLoading;
        /// <summary>
        /// The last page requested. It is rolled back by one when that page fails to load.
        /// </summary>
        private int _currentPage;
        private int _pageSize;
        private int _totalElements;
        private int _totalPages;
        private NoticeItemModel? _notice;
        private int? _noticeNo;

        public System.Windows.Input.ICommand RefreshCommand { get; }
        public event EventHandler<UiSignal<ServiceEvents, object?>>? Ui;

        public bool IsLoading { get => _isLoading; set => SetProperty(ref _isLoading, value); }
        public bool IsMoreLoading { get => _isMoreLoading; set => SetProperty(ref _isMoreLoading, value); }
        public int CurrentPage { get => _currentPage; set => SetProperty(ref _currentPage, value); }
        public int PageSize { get => _pageSize; set => SetProperty(ref _pageSize, value); }
        public int TotalElements
        {
            get => _totalElements;
            set => SetProperty(ref _totalElements, value);
        }
        public int TotalPages
        {
            get => _totalPages;
            set => SetProperty(ref _totalPages, value);
        }

        /// <summary>
        /// Cleared by LoadNotices and appended to by LoadNoticesMore, so after successful loads it
        /// holds pages 1 through CurrentPage in order.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<NoticeItemModel> Notices { get; } = new();

        /// <summary>
        /// Maps a list entry without content. The detail overload below also copies Content.
        /// </summary>
        private static NoticeItemModel Map(Notice n) => new()
        {
            No = n.No,
            IsNew = DateUtils.IsNewContent(n.RegDate, 3),
            Title = n.Title,
            RegDate = DateUtils.ToFormat(n.RegDate, "yyyy.MM.dd")
        };
        public NoticeViewModel()
        {
            _noticeClient = new NoticeClient();

            // Reloads the first page of 20 and then reselects the current NoticeNo with isRefresh
            // true. With NoticeNo 5, SelectedNotice(5, true) keeps Notice, resets the document and
            // fetches notice 5 again.
            RefreshCommand = new RelayCommand(async _ =>
            {
                await LoadNotices(1, 20);
                SelectedNotice(NoticeNo, true);
            });
        }

        /// <summary>
        /// Clears the list before the request, so a failed first page leaves it empty, with
        /// CurrentPage at 0 and both totals at 0.
        /// </summary>
        public async Task LoadNotices(int page, int size)
        {
            IsLoading = true;
            CurrentPage = page;
            PageSize = size;
            Notices.Clear();
            await LoadNoticesApi(page, size);
            IsLoading = false;
        }

        public async Task LoadNoticesMore()
        {
            // With TotalPages 3, a CurrentPage of 3 stops here because 3 < 4, while a CurrentPage
            // of 2 goes on to load page 3. After a failed load sets TotalPages to 0, this always
            // returns.
            if (TotalPages < CurrentPage + 1) return;
            IsMoreLoading = true;
            // Advanced before the request. The catch in LoadNoticesApi moves it back if the page
            // fails.
            CurrentPage++;
            await LoadNoticesApi(CurrentPage, PageSize);
            IsMoreLoading = false;
        }

        private async Task LoadNoticesApi(int page, int size)
        {
            try
            {
                var response = await _noticeClient.FetchNotices(page, size);
                // A null response sets both totals to 0, but the following foreach then throws on
                // the null data. The catch logs that, and the list stays as it was.
                TotalElements = response?.Pagination.TotalElements ?? 0;
                TotalPages = response?.Pagination.TotalPages ?? 0;
                foreach (var n in response?.Data)
                    Notices.Add(Map(n));
            }
            catch (Exception ex)
            {
                // The page counts as not loaded, so the next load-more asks for it again.
                CurrentPage = page - 1;
                LogManager.Instance.Log($"LoadNotices Error: {ex.Message}");
            }
        }

        public NoticeItemModel? Notice
        {
            get => _notice;
            set => SetProperty(ref _notice, value);
        }

        public int? NoticeNo
        {
            get => _noticeNo;
            set => SetProperty(ref _noticeNo, value);
        }

        private System.Windows.Controls.RichTextBox? _richTextBox;
        /// <summary>
        /// Supplied by the view. InitNotice and LoadNotice replace its Document.
        /// </summary>
        public System.Windows.Controls.RichTextBox RichTextBox
        {
            get => _richTextBox;
            set => SetProperty(ref _richTextBox, value);
        }

        /// <summary>
        /// An async void method, so callers cannot await the load or observe its failure. isInit is
        /// true for a null number, or for the same number selected again, when not refreshing. With
        /// NoticeNo 5, selecting 5 clears Notice and then reloads it. Selecting 7 keeps the old
        /// Notice until the new one arrives. Selecting null clears Notice and loads nothing.
        /// </summary>
        public async void SelectedNotice(int? noticeNo, bool isRefresh = false)
        {
            bool isInit = (noticeNo == null || NoticeNo == noticeNo) && !isRefresh;
            InitNotice(isInit);
            NoticeNo = noticeNo;
            if (NoticeNo != null)
                await LoadNotice();
        }
        /// <summary>
        /// Always resets NoticeNo and gives RichTextBox an empty FlowDocument. Notice itself is
        /// cleared only when isInit is true.
        /// </summary>
        public void InitNotice(bool isInit)
        {
            if (isInit)
                Notice = null;

            NoticeNo = null;
            RichTextBox.Document = new System.Windows.Documents.FlowDocument();
        }

        private static NoticeItemModel Map(NoticeDetail n) => new()
        {
            No = n.No,
            IsNew = DateUtils.IsNewContent(n.RegDate, 3),
            Title = n.Title,
            RegDate = DateUtils.ToFormat(n.RegDate, "yyyy.MM.dd"),
            Content = n.Content
        };

        public async Task LoadNotice()
        {
            try
            {
                if (NoticeNo == null)  // 조회할 NoticeNo가 없으면 종료해버린다
                    return;

                // The cast is valid because the null case returned above.
                int no = (int)NoticeNo;
                var response = await _noticeClient.FetchNoticeDetail(no);
                // When Data is null, Notice keeps its previous value, and the document below is
                // built from that value.
                if (response.Data != null)
                {
                    response.Data.No = no; // DTO에 No 없으니 후처리
                    Notice = Map(response.Data);
                }

                if (RichTextBox != null)
                {
                    // Waits briefly before the parse, which reads RichTextBox.ActualWidth.
                    await Task.Delay(10);
                    // Converts the HTML content to a FlowDocument using the application's
                    // "FontFamily" resource together with the box's font size and current width.
                    RichTextBox.Document = Telsavex.Core.Utils.HtmlToFlowDocument.ParseHtml(Notice.Content, (System.Windows.Media.FontFamily)Application.Current.Resources["FontFamily"], RichTextBox.FontSize, RichTextBox.ActualWidth);
                    RichTextBox.Document.PagePadding = new Thickness(0);
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged. The box keeps whatever Document it last had,
                // which after InitNotice is an empty one.
                LogManager.Instance.Log($"LoadNotice Error: {ex.Message}");
            }
        }
    }
}
