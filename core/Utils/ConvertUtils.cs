/*
 * Maps the API's codes to display labels. Every comparison ignores case, so "y", "dedi" or
 * "billing" match as well.
 */
using System;
using Telsavex.Core.Constants;

namespace Telsavex.Core.Utils
{
    /// <summary>The API's codes as the screens show them; an unknown code shows "-".</summary>
    public static class ConvertUtils
    {
        /// <summary>
        /// Only "Y" in any case gives true; null, "N" or any other text gives false.
        /// </summary>
        public static bool IsConnection(string? connectType) =>
            "Y".Equals(connectType, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Matching uses the enum member names, so renaming a SrvTypeCode member changes which
        /// codes match.
        /// </summary>
        public static string ToServiceType(string? srvType) =>
            nameof(SrvTypeCode.Dedi).Equals(srvType, StringComparison.OrdinalIgnoreCase) ? "통신사 고정 VPN"
            : nameof(SrvTypeCode.Dynamic).Equals(srvType, StringComparison.OrdinalIgnoreCase) ? "통신사 유동 VPN"
            : "-";

        public static string ToPayType(string? payType) =>
            "Normal".Equals(payType, StringComparison.OrdinalIgnoreCase) ? "일반 결제"
            : "Billing".Equals(payType, StringComparison.OrdinalIgnoreCase) ? "정기 결제"
            : "-";
    }
}
