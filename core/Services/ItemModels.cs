/*
 * Bindable rows for the service and notice lists. Each setter goes through
 * ObservableObject.SetProperty, which raises PropertyChanged only when the new value differs, so
 * reassigning a field updates the screen in place and setting the same value does nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Telsavex.Core.Services
{
    /// <summary>A row of the service list, with the labels the screens show.</summary>
    public class ServiceItemModel : ObservableObject
    {
        private string _subId = string.Empty;
        private string _srvType = string.Empty;
        private string _payType = string.Empty;
        private string _pubIp = string.Empty;
        private string _remainTimes = string.Empty;
        private string _endDate = string.Empty;
        private bool _isUsed;
        private bool _isConnected;

        public string SubId { get => _subId; set => SetProperty(ref _subId, value); }
        public string SrvType { get => _srvType; set => SetProperty(ref _srvType, value); }
        public string PayType { get => _payType; set => SetProperty(ref _payType, value); }
        public string PubIp { get => _pubIp; set => SetProperty(ref _pubIp, value); }
        /// <summary>
        /// RemainTimes and EndDate hold ready-made text, not dates, so the view shows them as
        /// given; an unset value shows as empty.
        /// </summary>
        public string RemainTimes { get => _remainTimes; set => SetProperty(ref _remainTimes, value); }
        public string EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
        /// <summary>
        /// IsUsed and IsConnected are independent flags; neither setter changes the other.
        /// </summary>
        public bool IsUsed { get => _isUsed; set => SetProperty(ref _isUsed, value); }
        public bool IsConnected { get => _isConnected; set => SetProperty(ref _isConnected, value); }
    }

    /// <summary>A row of the notice list; Content is the HTML of an opened notice.</summary>
    public class NoticeItemModel : ObservableObject
    {
        private int _no;
        private bool _isNew;
        private string _title = string.Empty;
        private string _regDate = string.Empty;
        private string _content = string.Empty;

        /// <summary>
        /// No has no role in equality: two rows with the same number are still distinct objects to
        /// the list.
        /// </summary>
        public int No { get => _no; set => SetProperty(ref _no, value); }
        /// <summary>
        /// IsNew is stored, not worked out from RegDate here; whoever fills the row must set it.
        /// </summary>
        public bool IsNew { get => _isNew; set => SetProperty(ref _isNew, value); }
        public string Title { get => _title; set => SetProperty(ref _title, value); }
        public string RegDate { get => _regDate; set => SetProperty(ref _regDate, value); }
        public string Content { get => _content; set => SetProperty(ref _content, value); }
    }
}
