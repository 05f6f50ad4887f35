/*
 * Drives a VPN service screen with two parts: a paged list of subscriptions in Services, and a
 * detail pane for the one subscription picked by SelectedService. List pages come from
 * ServiceClient.FetchServices and pass through Map, which overlays the live state of the
 * VpnConnection singleton on each row; the detail comes from GetServiceDetail through DetailMap,
 * which also sets IsExpired and the button visibilities. Status events from VpnConnection reach
 * the detail only between SubscribeEvents and UnSubscribeEvents. They are moved onto the WPF
 * dispatcher and turned into status text, an elapsed-time counter driven by a one-second
 * DispatcherTimer, progress dialogs, and a reload of the first list page. The remaining commands
 * start or stop a connection through the singleton, or open portal pages in the default browser.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using Telsavex.Core.API;
using Telsavex.Core.API.ApiModels;
using Telsavex.Core.Constants;
using Telsavex.Core.Models;
using Telsavex.Core.Services;
using Telsavex.Core.Utils;
using BrareMex.App.Constants;
using BrareMex.App.Services.Interface;
using BrareMex.App.Views.MessageBox;
using System.Windows;

namespace BrareMex.App.ViewModels
{
    /// <summary>
    /// The list state (Services and the paging fields) and the detail state (SubId, Service and the
    /// connection fields) sit side by side, and each list reload can rebuild rows while the detail
    /// keeps its own ServiceItemModel instance.
    /// </summary>
    public class ServiceViewModel : ObservableObject
    {
        // Client Instance
        private readonly ServiceClient _serviceClient;

        // List Data
        public ObservableCollection<ServiceItemModel> Services { get; } = new ObservableCollection<ServiceItemModel>();

        /// <summary>
        /// Reloads page 1 with 20 rows without clearing the selection, then reselects the same
        /// SubId with isRefresh set so the current Service stays visible until the new detail
        /// arrives.
        /// </summary>
        public ICommand RefreshCommand { get; }

        /// <summary>
        /// True while LoadServices waits for its page; HandleVpnState checks it so that status
        /// events do not start a second load on top of it.
        /// </summary>
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private bool _isMoreLoading;
        public bool IsMoreLoading
        {
            get => _isMoreLoading;
            set => SetProperty(ref _isMoreLoading, value);
        }


        private int _totalElements;
        public int TotalElements
        {
            get => _totalElements;
            set => SetProperty(ref _totalElements, value);
        }

        /// <summary>
        /// Holds the last page requested; LoadServicesMore moves it forward before fetching, and a
        /// failed fetch moves it back.
        /// </summary>
        private int _currentPage;
        public int CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }

        private int _pageSize;
        public int PageSize
        {
            get => _pageSize;
            set => SetProperty(ref _pageSize, value);
        }

        /// <summary>
        /// Set from the last response; it becomes 0 when the response is null, and then
        /// LoadServicesMore stops because 0 &lt; CurrentPage + 1.
        /// </summary>
        private int _totalPages;

        public int TotalPages
        {
            get => _totalPages;
            set => SetProperty(ref _totalPages, value);
        }

        /// <summary>
        /// Builds a list row. For a non-expired record, the live VpnConnection session overrides
        /// the API's connection flag: the row counts as connected only if the singleton is
        /// connected with the same SubId. An expired row keeps the flag derived from ConnectType,
        /// and all its other fields are blanked.
        /// </summary>
        private static ServiceItemModel Map(Telsavex.Core.API.ApiModels.Service s)
        {
            bool isExpired = DateUtils.IsExpired(s.EndDate);

            ServiceItemModel model = new ServiceItemModel
            {
                IsConnected = ConvertUtils.IsConnection(s.ConnectType),
                SubId = s.SubId,
            };

            if (isExpired)
            {
                model.IsUsed = false;
                model.SrvType = ConvertUtils.ToServiceType("");
                model.PubIp = "-";
                model.RemainTimes = "-";
                model.EndDate = "-";
            }
            else
            {
                model.IsUsed = s.SrvType != null;
                model.SrvType = ConvertUtils.ToServiceType(s.SrvType);
                model.PayType = ConvertUtils.ToPayType(s.PayType);
                model.PubIp = s.PubIp ?? "-";
                // Only the "일반 결제" pay type shows a remaining time; any other pay type shows the
                // text "정기 결제" in that column.
                model.RemainTimes =
                    model.PayType.Equals("일반 결제") ? DateUtils.GetRemainTime(s.EndDate) : "정기 결제";
                model.EndDate = DateUtils.ToFormat(s.EndDate, "yyyy-MM-dd");

                var current = VpnConnection.Instance;
                // If there is no session, Equals receives null and returns false, so the row falls
                // to the not-connected branch.
                if (current.IsConnected && s.SubId.Equals(current.Session?.SubId))
                {
                    model.IsConnected = true;
                    model.PubIp = VpnConnection.Instance.Session?.AccessInfo?.Pip ?? "-";
                }
                else
                {
                    model.IsConnected = false;
                    // A row of this type that is not the live session shows "-" instead of the IP
                    // from the API, while other types keep the API value.
                    if (model.SrvType.Equals("통신사 유동 VPN"))
                    {
                        model.PubIp = "-";
                    }
                }
            }

            return model;
        }


        /// <summary>
        /// Starts as true so the detail shows the disconnected state before any status has been
        /// handled.
        /// </summary>
        private bool _isDisConnected = true;

        /// <summary>
        /// Replaces the list with one page. With isInit true it also resets the detail through
        /// InitService, which clears Service. IsLoading always returns to false, because
        /// LoadServicesApi catches its own errors.
        /// </summary>
        public async Task LoadServices(int page, int size, bool isInit = true)
        {
            IsLoading = true;
            CurrentPage = page;
            PageSize = size;
            // The list is emptied before the await, so it stays empty while the request is
            // pending.
            Services.Clear();
            await LoadServicesApi(page, size);
            if (isInit)
            {
                InitService();
            }


            IsLoading = false;
        }

        /// <summary>
        /// Appends the next page. Example: with TotalPages 3, CurrentPage 2 fetches page 3, while
        /// CurrentPage 3 returns because 3 &lt; 4.
        /// </summary>
        public async Task LoadServicesMore()
        {
            if (TotalPages < CurrentPage + 1)
            {
                return;
            }

            IsMoreLoading = true;
            CurrentPage++;
            await LoadServicesApi(CurrentPage, PageSize);
            IsMoreLoading = false;
        }

        private async Task LoadServicesApi(int page, int size)
        {
            try
            {
                ListResponse<Telsavex.Core.API.ApiModels.Service> response =
                    await _serviceClient.FetchServices(page, size, "");

                // A null response leaves the totals at 0. The foreach on a null Data throws, and
                // the catch below logs it, so the page just stays empty.
                TotalElements = response?.Pagination.TotalElements ?? 0;
                TotalPages = response?.Pagination.TotalPages ?? 0;
                foreach (Telsavex.Core.API.ApiModels.Service service in response?.Data)
                {
                    Services.Add(Map(service));
                }

                // The sort runs over the whole collection, so rows from earlier pages are merged
                // and reordered together with the new ones.
                SortServicesByPriority();
            }
            catch (Exception ex)
            {
                // The page counts as not loaded, so the next load-more asks for it again.
                CurrentPage = page - 1;
                LogManager.Instance.Log($"LoadServices Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Puts used rows first and, within each group, connected rows first. OrderBy is stable, so
        /// ties keep the API order. The collection is rebuilt by Clear and Add, and each Add raises
        /// its own change notification.
        /// </summary>
        public void SortServicesByPriority()
        {
            var sorted = Services
                .OrderByDescending(s => s.IsUsed)
                .ThenByDescending(s => s.IsConnected)
                .ToList();

            Services.Clear();
            foreach (var item in sorted)
            {
                Services.Add(item);
            }
        }

        // Connect

        public ICommand ConnectCommand { get; }
        public ICommand DisconnectCommand { get; }

        public ICommand CommonConnectCommand { get; }

        public ICommand SelectProtocolCommand { get; }
        public ICommand IpChangeCommand { get; }

        public ICommand ServiceExtendCommand { get; }

        public ICommand ServiceApplyCommand { get; }

        // 선택된 서비스 아이템 SubId
        private string _subId;

        /// <summary>
        /// The selected subscription id. InitService sets it to null, and SelectedService then
        /// assigns the new value.
        /// </summary>
        public string SubId
        {
            get => _subId;
            set => SetProperty(ref _subId, value);
        }

        /// <summary>
        /// The detail model made by DetailMap. SetStatus*, LoadService and the button handlers read
        /// it without a null check.
        /// </summary>
        private ServiceItemModel _service;

        public ServiceItemModel Service
        {
            get => _service;
            set => SetProperty(ref _service, value);
        }

        private bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => SetProperty(ref _isConnected, value);
        }

        /// <summary>
        /// Not simply the inverse of IsConnected: while connecting or reconnecting, both flags are
        /// false.
        /// </summary>
        public bool IsDisConnected
        {
            get => _isDisConnected;
            set => SetProperty(ref _isDisConnected, value);
        }

        private VPNProtocol _selectedProtocol = VPNProtocol.OpenVPN;

        public VPNProtocol SelectedProtocol
        {
            get => _selectedProtocol;
            set => SetProperty(ref _selectedProtocol, value);
        }

        private string _connectStatus;

        public string ConnectStatus
        {
            get => _connectStatus;
            set => SetProperty(ref _connectStatus, value);
        }

        private string _pubIp;

        public string PubIp
        {
            get => _pubIp;
            set => SetProperty(ref _pubIp, value);
        }

        private string _connectedTime;

        public string ConnectedTime
        {
            get => _connectedTime;
            set => SetProperty(ref _connectedTime, value);
        }

        /// <summary>
        /// Set by DetailMap. ConnectVisibility and ApplyVisibility are computed from it and have no
        /// setters, so they are notified here, only when the value actually changes.
        /// </summary>
        private bool _isExpired;

        public bool IsExpired
        {
            get => _isExpired;
            set
            {
                if (SetProperty(ref _isExpired, value))
                {
                    OnPropertyChanged(nameof(ConnectVisibility));
                    OnPropertyChanged(nameof(ApplyVisibility));
                }
            }
        }

        private System.Windows.Visibility _ipChangeVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility IpChangeVisibility
        {
            get => _ipChangeVisibility;
            set => SetProperty(ref _ipChangeVisibility, value);
        }

        private System.Windows.Visibility _serviceExtendVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility ServiceExtendVisibility
        {
            get => _serviceExtendVisibility;
            set => SetProperty(ref _serviceExtendVisibility, value);
        }

        /// <summary>
        /// ConnectVisibility and ApplyVisibility are always opposites: one is visible while the
        /// other is collapsed.
        /// </summary>
        public System.Windows.Visibility ConnectVisibility =>
            IsExpired ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

        public System.Windows.Visibility ApplyVisibility =>
            !IsExpired ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;

        private System.Windows.Visibility _remainTimesVisibility = System.Windows.Visibility.Collapsed;

        public System.Windows.Visibility RemainTimesVisibility
        {
            get => _remainTimesVisibility;
            set => SetProperty(ref _remainTimesVisibility, value);
        }

        private BrareMex.App.Services.Interface.IDialogService _dialogService;
        /// <summary>
        /// Opened by OnConnect and closed either by HandleVpnState on any status other than
        /// Connecting or Disconnecting, or by OnConnect itself when the attempt fails.
        /// </summary>
        private ConnectingBox _connectingBox;
        private DisConnectingBox _disconnectingBox;
        /// <summary>
        /// Blocks a second OnConnect while an attempt is running; it is cleared in the finally
        /// block of the background task, or when the user declines the duplicate-connect prompt.
        /// </summary>
        private bool _isConnectTry = false;
        private DispatcherTimer _timer;
        /// <summary>
        /// Taken from VpnConnection.LastConnectTime on connect and cleared by InitService; while it
        /// is null, the timer shows zero.
        /// </summary>
        private DateTime? _startTime = null;

        /// <summary>
        /// The timer is only created here; SetStatusConnected starts it and SetStatusConnecting or
        /// SetStatusDisconnected stop it.
        /// </summary>
        public ServiceViewModel(IDialogService dialogService)
        {
            _serviceClient = new ServiceClient();
            _dialogService = dialogService;

            RefreshCommand = new RelayCommand(async _ =>
            {
                await LoadServices(1, 20, false);
                await SelectedService(SubId, true);
            });

            ConnectCommand = new RelayCommand(_ => OnConnect());
            DisconnectCommand = new RelayCommand(_ => OnDisconnect());
            CommonConnectCommand = new RelayCommand(_ => OnCommonConnect());
            SelectProtocolCommand = new RelayCommand(param =>
            {
                if (param is string protocol) OnProtocolSelected(protocol);
            });
            IpChangeCommand = new RelayCommand(_ => OnIpChange());
            ServiceExtendCommand = new RelayCommand(_ => OnServiceExtend());
            ServiceApplyCommand = new RelayCommand(_ => OnServiceApply());

            _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _timer.Tick += TimerTick;
        }

        /// <summary>
        /// The singleton holds this view model through the handler until UnSubscribeEvents runs.
        /// Adding the handler twice makes every status be handled twice.
        /// </summary>
        public void SubscribeEvents()
        {
            VpnConnection.Instance.OnStatusChanged += OnVpnStatusChanged;
        }

        public void UnSubscribeEvents()
        {
            VpnConnection.Instance.OnStatusChanged -= OnVpnStatusChanged;
        }

        /// <summary>
        /// The comparison uses the old SubId, before InitService sets it to null. Examples: an
        /// empty id clears Service and loads nothing; the same id clears Service and reloads it; a
        /// different id, or a refresh, keeps the old Service until LoadService replaces it.
        /// </summary>
        public async Task SelectedService(string subId, bool isRefresh = false)
        {
            var isInit = string.IsNullOrWhiteSpace(subId) || string.Equals(SubId, subId);
            InitService(isInit && !isRefresh);

            SubId = subId;
            if (!string.IsNullOrWhiteSpace(SubId))
            {
                await LoadService();
            }
        }

        /// <summary>
        /// Puts the connection display back to disconnected and zero time. Service is cleared only
        /// when isInit is true.
        /// </summary>
        public void InitService(bool isInit = true)
        {
            if (isInit)
            {
                Service = null;
            }

            SubId = null;
            SelectedProtocol = VPNProtocol.OpenVPN;
            IsConnected = false;
            IsDisConnected = true;
            _startTime = null;
            _isConnectTry = false;
            ConnectStatus = "접속해제";
            ConnectedTime = "00:00:00";
        }

        /// <summary>
        /// Unlike Map, this sets IsExpired and RemainTimesVisibility as side effects and does not
        /// look at the live session. For a non-expired record, RemainTimes is always computed, and
        /// EndDate shows "정기 결제" unless the pay type is "일반 결제".
        /// </summary>
        private ServiceItemModel DetailMap(Telsavex.Core.API.ApiModels.Service s)
        {
            IsExpired = DateUtils.IsExpired(s.EndDate);

            ServiceItemModel model = new ServiceItemModel
            {
                IsConnected = ConvertUtils.IsConnection(s.ConnectType),
                SubId = s.SubId,
            };

            if (IsExpired)
            {
                model.IsUsed = false;
                model.SrvType = ConvertUtils.ToServiceType("");
                model.PayType = ConvertUtils.ToPayType("");
                model.PubIp = "-";
                model.RemainTimes = "-";
                model.EndDate = "-";
            }
            else
            {
                model.IsUsed = s.SrvType != null;
                model.SrvType = ConvertUtils.ToServiceType(s.SrvType);
                model.PayType = ConvertUtils.ToPayType(s.PayType);
                model.PubIp = s.PubIp ?? "-";
                model.RemainTimes = DateUtils.GetRemainTime(s.EndDate);
                model.EndDate = model.PayType.Equals("일반 결제")
                    ? DateUtils.ToFormat(s.EndDate, "yyyy-MM-dd")
                    : "정기 결제";
            }

            // Example: a non-expired "일반 결제" service shows the remaining time; an expired one, or
            // one with any other pay type, hides it.
            RemainTimesVisibility = !IsExpired && model.PayType.Equals("일반 결제") ? Visibility.Visible : Visibility.Collapsed;
            return model;
        }

        /// <summary>
        /// Needs SubId to be set. The buttons are hidden first, so a failed fetch leaves them
        /// hidden. If the response has no data, the previous Service stays; if that is null, the
        /// lines below throw and the catch logs the error.
        /// </summary>
        public async Task LoadService()
        {
            try
            {
                // UI 초기화 (버튼 숨기기)
                IpChangeVisibility = System.Windows.Visibility.Collapsed;
                ServiceExtendVisibility = System.Windows.Visibility.Collapsed;

                ObjectResponse<Telsavex.Core.API.ApiModels.Service> response = await _serviceClient.GetServiceDetail(SubId);
                if (response?.Data != null)
                {
                    Service = DetailMap(response.Data);
                }

                // 연결된 서비스라면 Session 체크 주기
                if (VpnConnection.Instance?.Session?.SubId == Service.SubId)
                {
                    // When the selected service is the live session, the protocol selection
                    // follows the protocol the session actually uses.
                    OnProtocolSelected(VpnConnection.Instance.Session.Protocol.ToString());
                    PubIp = Service.PubIp;
                }
                else
                {
                    PubIp = Service.SrvType.Equals("통신사 고정 VPN") ? Service.PubIp : "-";
                }

                // 외부 상태 확인 갱신
                OnVpnStatusChanged(this,
                    (VpnConnection.Instance.ConnectProgress, VpnConnection.Instance?.Session));

                // 서비스 속성에 따른 처리
                if (Service.PayType.Equals("정기 결제") && Service.SrvType.Equals("통신사 고정 VPN"))
                {
                    // 연장 버튼 비노출
                    // 팔랑 버튼 노출
                    IpChangeVisibility = System.Windows.Visibility.Visible;
                }

                // The resulting button rules: "정기 결제" with "통신사 고정 VPN" shows only IP change; "일반
                // 결제" shows extend, plus IP change for "통신사 고정 VPN"; every other combination shows
                // neither button.
                if (Service.PayType.Equals("일반 결제"))
                {
                    ServiceExtendVisibility = System.Windows.Visibility.Visible;
                    if (Service.SrvType.Equals("통신사 고정 VPN"))
                    {
                        IpChangeVisibility = System.Windows.Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"LoadService Error: {ex.Message}");
            }
        }

        // 연결 기능
        private void OnConnect()
        {
            // Ignores the request when no service is selected, when the service is unused, when an
            // attempt is already running, or while the singleton is reconnecting.
            if (Service == null || !Service.IsUsed || _isConnectTry || VpnConnectionStatus.ReConnecting.Equals(VpnConnection.Instance.ConnectProgress)) return;
            _isConnectTry = true;

            // If any session is already connected, even one for this same service, the user must
            // confirm; the prompt shows that session's SubId.
            if (VpnConnection.Instance.IsConnected && !_dialogService.ShowConfirm(
                    VpnConnection.Instance.Session.SubId,
                    AppConstants.PopupMessages.DuplicateConnect))
            {
                _isConnectTry = false;
                return;
            }

            // Only "통신사 고정 VPN" maps to Dedi; every other type, including an empty one, maps to
            // Dynamic.
            var srvType = "통신사 고정 VPN".Equals(Service.SrvType) ? SrvTypeCode.Dedi : SrvTypeCode.Dynamic;
            _connectingBox = _dialogService.ConnectingBox();
            // The connection runs off the UI thread. On success the dialog is closed by the status
            // events; a false result or an exception closes it here on the dispatcher.
            Task.Run(async () =>
            {
                try
                {
                    var result = await VpnConnection.Instance.ConnectAsync(SelectedProtocol,
                        Service.SubId, srvType);
                    if (!result) throw new Exception();
                }
                catch (Exception)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _connectingBox?.Close_Box();
                        _connectingBox = null;
                    });
                }
                finally
                {
                    _isConnectTry = false;
                }
            });
        }

        // 해제 기능
        private void OnDisconnect()
        {
            // Fire and forget: the UI changes only through the Disconnecting and Disconnected
            // events that follow.
            Task.Run(async () => { await VpnConnection.Instance.DisconnectAsync(); });
        }

        /// <summary>
        /// Matches names without regard to case, so "ikev2" selects IKEV2; an unknown name leaves
        /// SelectedProtocol as it is.
        /// </summary>
        private void OnProtocolSelected(string protocolName)
        {
            VPNProtocol protocol;
            if (protocolName.Equals("OpenVPN", StringComparison.OrdinalIgnoreCase))
                protocol = VPNProtocol.OpenVPN;
            else if (protocolName.Equals("PPTP", StringComparison.OrdinalIgnoreCase))
                protocol = VPNProtocol.PPTP;
            else if (protocolName.Equals("L2TP", StringComparison.OrdinalIgnoreCase))
                protocol = VPNProtocol.L2TP;
            else if (protocolName.Equals("IKEV2", StringComparison.OrdinalIgnoreCase))
                protocol = VPNProtocol.IKEV2;
            else
                protocol = SelectedProtocol;

            SelectedProtocol = protocol;
        }

        // VPN 상태 변경 콜백
        private void OnVpnStatusChanged(object sender,
            (VpnConnectionStatus status, VpnSessionContext context) state)
        {
            // Ignores events for other services or when no service is selected. Events may arrive
            // on a worker thread, so they are marshalled with a blocking Invoke onto the UI
            // thread.
            if (Service == null || state.context?.SubId != Service.SubId) return;
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    HandleVpnState(sender, state.status, state.context);
                });
            }
            else
            {
                HandleVpnState(sender, state.status, state.context);
            }
        }

        /// <summary>
        /// Applies one status to the detail pane. Canceled resets the pane without an alert, while
        /// Failed, NetworkError and ForceDisconnected each show their own message.
        /// </summary>
        private void HandleVpnState(object sender, VpnConnectionStatus status, VpnSessionContext context)
        {
            // 접속 시도 팝업 해제
            if (!VpnConnectionStatus.Connecting.Equals(status) &&
                !VpnConnectionStatus.Disconnecting.Equals(status))
            {
                _connectingBox?.Close_Box();
                _connectingBox = null;
            }

            switch (status)
            {
                case VpnConnectionStatus.Connecting:
                    SetStatusConnecting();
                    break;

                case VpnConnectionStatus.ReConnecting:
                    SetStatusConnecting(true);
                    break;

                case VpnConnectionStatus.Connected:
                    SetStatusConnected(context);
                    break;

                case VpnConnectionStatus.Disconnecting:
                    _disconnectingBox = _dialogService.DisConnectingBox();
                    break;

                case VpnConnectionStatus.Disconnected:
                    SetStatusDisconnected();
                    _disconnectingBox?.Close_Box();
                    break;

                case VpnConnectionStatus.NetworkError:
                    SetStatusDisconnected();
                    _dialogService.ShowAlert(AppConstants.PopupMessages.NetworkError);
                    break;

                case VpnConnectionStatus.Failed:
                case VpnConnectionStatus.Canceled:
                    SetStatusDisconnected();
                    if (VpnConnectionStatus.Failed.Equals(status))
                    {
                        _dialogService.ShowAlert(AppConstants.PopupMessages.ConnectFailed);
                    }
                    break;

                case VpnConnectionStatus.ForceDisconnected:
                    SetStatusDisconnected();
                    _dialogService.ShowAlert(AppConstants.PopupMessages.ForceDisConnectFailed);
                    break;
            }

            try
            {
                // Only events raised by the connection object reload the list; the direct call
                // from LoadService passes this view model as the sender.
                if (sender is VpnConnection)
                {
                    // A load already awaiting its page maps the rows with the new status when it
                    // arrives, so a second one would only add the same rows again.
                    if (!IsLoading && (status == VpnConnectionStatus.Connected || status == VpnConnectionStatus.Disconnected))
                    {
                        // Reloads page 1 with 20 rows and isInit false, so the selected service
                        // and detail stay in place while the row badges are rebuilt by Map.
                        LoadServices(1, 20, false);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// With retry set, the timer and ConnectedTime are left running, so a reconnect does not
        /// reset the elapsed time.
        /// </summary>
        private void SetStatusConnecting(bool retry = false)
        {
            ConnectStatus = "접속중";
            IsConnected = false;
            IsDisConnected = false;
            if (!retry)
            {
                _timer.Stop();
                ConnectedTime = "00:00:00";
            }
            PubIp = Service.SrvType.Equals("통신사 고정 VPN") ? Service.PubIp : "-";
        }

        /// <summary>
        /// The start time comes from the singleton rather than from now, so opening the detail
        /// during a session that is already connected counts from the real connect time. Only the
        /// detail model's IsConnected changes here; list rows change through the reload.
        /// </summary>
        private void SetStatusConnected(VpnSessionContext context)
        {
            ConnectStatus = "접속완료";
            IsConnected = true;
            IsDisConnected = false;
            _startTime = VpnConnection.Instance.LastConnectTime;
            _timer.Start();
            PubIp = context.AccessInfo.Pip ?? "-";
            Service.IsConnected = true;
        }

        /// <summary>
        /// Fixed-IP services keep showing their assigned IP while disconnected; other types show
        /// "-".
        /// </summary>
        private void SetStatusDisconnected()
        {
            ConnectStatus = "접속해제";
            IsConnected = false;
            IsDisConnected = true;
            _timer.Stop();
            ConnectedTime = "00:00:00";
            PubIp = Service.SrvType.Equals("통신사 고정 VPN") ? Service.PubIp : "-";
            Service.IsConnected = false;
        }

        // Timer
        private void TimerTick(object sender, EventArgs e)
        {
            if (!_startTime.HasValue)
            {
                ConnectedTime = "00:00:00";
            }
            else
            {
                var diff = DateTime.Now - _startTime.Value;
                ConnectedTime = $"{(int)diff.TotalHours:D2}:{diff.Minutes:D2}:{diff.Seconds:D2}";
            }
        }

        // IP 변경 버튼 클릭
        private void OnIpChange()
        {
            // UseShellExecute lets the shell open the address in the default browser.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("https://dev.portal.example/my/ip-change")
                {
                    UseShellExecute = true
                });
        }

        // 서비스 연장/신청 버튼 클릭: 현재 서비스의 서비스 유형, 종류에 따라 다르게 동작
        private void OnServiceExtend()
        {
            var url = "https://dev.portal.example/payment/integration-normal";
            if ("정기 결제".Equals(Service.PayType))
            {
                if ("통신사 고정 VPN".Equals(Service.SrvType))
                {
                    // 정기결제 + 고정IP
                    url = "https://dev.portal.example/payment/integration-billing";
                }
                else
                {
                    // 정기결제 + 유동IP
                    url = "https://dev.portal.example/payment/integration-billing";
                }
            }
            else
            {
                // 일반결제
                // 일반결제인 경우 IP유형 상관없이 서비스 연장 수행
                url = "https://dev.portal.example/payment/integration-normal";
            }

            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url)
            {
                UseShellExecute = true
            });
        }

        // 서비스 도입 버튼 클릭: 사이트 메인으로 이동
        private void OnServiceApply()
        {
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo("https://dev.portal.example")
                {
                    UseShellExecute = true
                });
        }

        // 통합 접속 버튼
        private void OnCommonConnect()
        {
            // IsConnected is false while connecting, so pressing the button during an attempt
            // calls OnConnect, which then stops at its _isConnectTry guard.
            if (IsConnected)
            {
                OnDisconnect();
            }
            else
            {
                OnConnect();
            }
        }
    }
}
