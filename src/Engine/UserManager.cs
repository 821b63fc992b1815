using System;
using FlaxClient.Utilities;

namespace FlaxClient.Engine
{
    /// <summary>
    /// Manager for Flax Launcher users
    /// </summary>
    public sealed class UserManager : FlaxModule
    {
        private static readonly UserManager _instance = new UserManager();

        /// <summary>
        /// The flag is plain, with no locking, so login and logout are expected on one thread.
        /// </summary>
        private bool _isLoggedIn = false;

        /// <summary>Gets instance of Flax Launcher users manager</summary>
        public static UserManager Instance => _instance;

        /// <summary>
        /// Gets true if user is logged in Flax Backend services.
        /// </summary>
        public bool IsLoggedIn => _isLoggedIn;

        public event Action UserLogin;
        public event Action UserLogout;

        /// <summary>
        /// Calling this while already logged in (a repeated or refreshed login) keeps the session. It
        /// returns without raising UserLogin.
        /// </summary>
        public void OnLogin()
        {
            if (_isLoggedIn)
            {
                return;
            }
            Logger.Instance.Write("User logged in");

            _isLoggedIn = true;
            UserLogin?.Invoke();
        }

        public void OnLogout()
        {
            // A repeated logout is ignored, so UserLogout fires only once per session.
            if (!_isLoggedIn)
                return;
            Logger.Instance.Write("User logged out");

            _isLoggedIn = false;
            UserLogout?.Invoke();
        }
    }
}
