using System.Collections.Generic;

namespace Telsavex.Core.API.ApiModels
{
    /// <summary>
    /// A VPN service. Codes: SrvType is a SrvTypeCode name, PayType "Normal" (one-time) or
    /// "Billing" (subscription), ConnectType and ServiceEndedYn "Y" or "N"; dates are
    /// "yyyy-MM-ddTHH:mm:ss".
    /// </summary>
    public class Service
    {
        public string SubId { get; set; } = string.Empty;
        public string? SrvType { get; set; }
        public string? PayType { get; set; }
        public string? PubIp { get; set; }
        public string? EndDate { get; set; }
        public string? ConnectType { get; set; }
        public string ServiceEndedYn { get; set; } = string.Empty;
    }

    public class Notice
    {
        public int No { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? RegDate { get; set; }
    }

    public class NoticeDetail
    {
        public int No { get; set; }
        public string Title { get; set; } = string.Empty;
        public string? RegDate { get; set; }
        public string Content { get; set; } = string.Empty;
    }

    public class ListResponse<T>
    {
        public List<T> Data { get; set; } = new();
        public Pagination Pagination { get; set; } = new();
    }

    public class Pagination
    {
        public int TotalElements { get; set; }
        public int TotalPages { get; set; }
    }

    public class ObjectResponse<T>
    {
        public T? Data { get; set; }
    }

    /// <summary>A service's access info: the public IP it gives, and the dialers' server and credentials.</summary>
    public class AccessInfo
    {
        public string? Pip { get; set; }
        public string Host { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class SignInResult
    {
        public string AccessToken { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public string MemberType { get; set; } = string.Empty;
    }

    public class AppVersion
    {
        public string Version { get; set; } = string.Empty;
    }
}
