using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Telsavex.Core.API;
using Telsavex.Core.API.ApiModels;
using Telsavex.Core.Security;
using Telsavex.Core.Utils;

namespace Telsavex.Core.Services
{
    public class SettingManager
    {
        private readonly string _name;

        public SettingManager(string name) => _name = name;

        /// <summary>
        /// When the API's latest version of this app type is newer than SecureOptions.AppVersion,
        /// starts the updater from the program's folder and ends this process. Otherwise, or when
        /// the check fails (logged), it returns.
        /// </summary>
        public async Task CheckForUpdatesAsync(string updaterName, int type)
        {
            try
            {
                var latest = (await new ApiClient().Send<ObjectResponse<AppVersion>>(HttpMethod.Get, $"api/app/version?type={type}"))?.Data;
                if (latest == null || Version.Parse(latest.Version) <= Version.Parse(SecureSettings.Options.AppVersion))
                    return;

                LogManager.Instance.Log($"{_name} {SecureSettings.Options.AppVersion} updates to {latest.Version}");
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, updaterName));
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Log($"{_name} update check failed: {ex.Message}");
            }
        }
    }
}
