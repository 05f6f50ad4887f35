using System;
using System.Windows.Controls;

namespace BrareMex.App
{
    /// <summary>Who is signed in and which page shows; Dispose clears it on logout.</summary>
    public class AppState : IDisposable
    {
        public bool IsLogin { get; set; }
        public string CurrentUserId { get; set; } = string.Empty;
        public UserControl? CurrentPage { get; set; }

        public void Dispose()
        {
            IsLogin = false;
            CurrentUserId = string.Empty;
            CurrentPage = null;
        }
    }
}
