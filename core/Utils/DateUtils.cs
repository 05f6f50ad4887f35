using System;
using System.Globalization;

namespace Telsavex.Core.Utils
{
    /// <summary>Dates as the API gives them ("yyyy-MM-ddTHH:mm:ss", local time).</summary>
    public static class DateUtils
    {
        private static DateTime? Parse(string? date) =>
            DateTime.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : null;

        /// <summary>A service with no readable end date counts as expired.</summary>
        public static bool IsExpired(string? endDate) => Parse(endDate) is not { } end || end <= DateTime.Now;

        public static string GetRemainTime(string? endDate)
        {
            var remain = (Parse(endDate) ?? DateTime.Now) - DateTime.Now;
            if (remain < TimeSpan.Zero)
                remain = TimeSpan.Zero;
            return $"{remain.Days}일 {remain.Hours}시간 {remain.Minutes}분";
        }

        public static string ToFormat(string? date, string format) =>
            Parse(date)?.ToString(format, CultureInfo.InvariantCulture) ?? "-";

        /// <summary>True when the date lies within the last <paramref name="days"/> days.</summary>
        public static bool IsNewContent(string? regDate, int days) =>
            Parse(regDate) is { } reg && reg > DateTime.Now.AddDays(-days);
    }
}
