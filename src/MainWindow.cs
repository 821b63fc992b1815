/*
 * Main launcher window. It builds a fixed set of pages once and shows at most one at a time inside
 * a fill-docked panel, next to the menu and status bar. When the login page is shown, it replaces
 * all of that content, and the content comes back once UserManager reports a login. Pages are
 * looked up by exact runtime type. Closing asks for confirmation while background jobs run; after
 * closing, the window shuts its pages and calls Client.RequestExit, which ends the main loop.
 */
using CefSharp;
using CefSharp.WinForms;
using FlaxClient.UI;
using FlaxClient.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;
using FlaxClient.Engine;

namespace FlaxClient
{
    /// <summary>
    /// Defines an application window.
    /// </summary>
    internal class MainWindow : Form
    {
        UI.StatusStrip _statusStrip;
        UI.Menu _menu;
        Panel _pagePanel;

        /// <summary>
        /// True while Login has replaced the window's content. ShowLogin and HideLogin check it, so
        /// calling either twice does nothing the second time.
        /// </summary>
        bool _isLoginPageInUse;
        /// <summary>
        /// The page currently in _pagePanel, or null when none is shown.
        /// </summary>
        UI.Page _currentPage;

        /// <summary>
        /// List of pages.
        /// </summary>
        public Page[] Pages;
        public LoginPage Login;
        public LauncherProxy Proxy = new LauncherProxy();

        internal MainWindow()
        {
            CreateUI();
        }
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            
            // The WCF timeout stays at zero while the window is shown; OnClosed sets it back to 10
            // seconds.
            CefSharpSettings.WcfTimeout = TimeSpan.Zero;

            // The news page is always the first page shown.
            ShowPage<NewsPage>();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The prompt appears only while jobs are running. Cancel keeps the window open and
            // skips base.OnClosing; OK, or no running jobs, lets the close go ahead.
            if (JobsManager.Instance.IsRunning && MessageBox.Show("There is one or more active jobs running in a background that should end. Are you sure to exit?", "Cancel async task?", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            else
            {
                base.OnClosing(e);
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The current page is detached from the panel before the pages are told to close.
            ShowPage(null);
            Hide();

            // Only the pages in Pages get OnClose; Login is held separately and isn't in that
            // array.
            for (int i = 0; i < Pages.Length; i++)
                Pages[i].OnClose();
            
            // Process UI
            Application.DoEvents();
            
            // Restore normal timeout value
            CefSharpSettings.WcfTimeout = new TimeSpan(0, 0, 0, 10);

            // Exit application
            Client.Instance.RequestExit();
            
            base.OnClosed(e);
        }

        /// <summary>
        /// The setter goes through ShowPage, so assigning the page already shown does nothing and
        /// assigning null clears the panel.
        /// </summary>
        public Page CurrentPage
        {
            get => _currentPage;
            set => ShowPage(value);
        }

        /// <summary>
        /// Gets the menu control.
        /// </summary>
        public UI.Menu MenuControl => _menu;

        /// <summary>
        /// Gets the status bar control.
        /// </summary>
        public UI.StatusStrip StatusControl => _statusStrip;

        /// <summary>
        /// The order of Pages matters, because GetPage and ShowPage&lt;T&gt; return the first entry
        /// whose type matches.
        /// </summary>
        void CreateUI()
        {
            // Create pages
            Pages = new Page[]
            {
                new NewsPage(this),
                new StorePage(this),
                new LearnPage(this),
                new CommunityPage(this),
                new EnginePage(this),
                new ProjectsPage(this),
                new LibraryPage(this),
            };
            // Login is built here but added to Controls only by ShowLogin.
            Login = new LoginPage(this);

            KeyPreview = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1350, 760); // Default size to fit 85% of 1920x1080 screen
            MinimumSize = new Size(790, 550); // The minimum width that will fit the pages is around 780px
            BackColor = Style.BackgroundColor;
            DoubleBuffered = true;
            StartPosition = FormStartPosition.CenterScreen;
            Icon = Properties.Resources.Icon;
            Name = "Flax Launcher";
            Text = "Flax Launcher";

            // Pages panel
            _pagePanel = new Panel
            {
                Dock = DockStyle.Fill,
            };
            // The fill panel is added before the menu and status strip. HideLogin re-adds them in
            // the same order, so the layout comes back the same.
            Controls.Add(_pagePanel);

            // Menu
            _menu = new UI.Menu();
            Controls.Add(_menu);

            // Status
            _statusStrip = new UI.StatusStrip();
            Controls.Add(_statusStrip);
            
            ResumeLayout(false);

            // When a login happens while the login page is up, this handler restores the normal
            // content.
            UserManager.Instance.UserLogin += OnUserLogin;
        }

        /// <summary>
        /// Shows the login page.
        /// </summary>
        public void ShowLogin()
        {
            if (_isLoginPageInUse)
                return;
            Logger.Instance.Write("Show login page");
            _isLoginPageInUse = true;
            SuspendLayout();
            // Clear detaches the panel, menu and status strip without disposing them. They stay in
            // fields so HideLogin can put them back.
            Controls.Clear();
            Controls.Add(Login);
            ResumeLayout(true);
            // OpenLogin runs only after Login is part of the form.
            Login.OpenLogin();
        }

        void OnUserLogin()
        {
            // Logins that happen while the login page isn't shown are ignored.
            if (!_isLoginPageInUse)
                return;
            HideLogin();
        }

        /// <summary>
        /// Hides the login page.
        /// </summary>
        public void HideLogin()
        {
            if (!_isLoginPageInUse)
                return;
            Logger.Instance.Write("Hide login page");
            _isLoginPageInUse = false;
            SuspendLayout();
            Controls.Clear();
            Controls.Add(_pagePanel);
            Controls.Add(_menu);
            Controls.Add(_statusStrip);
            ResumeLayout(true);
            // After the login page is hidden, the window always returns to the news page, whatever
            // page was shown before.
            ShowPage<NewsPage>();
        }

        /// <summary>
        /// Gets the page UI control.
        /// </summary>
        /// <typeparam name="T">The page type.</typeparam>
        /// <returns>The page UI.</returns>
        public T GetPage<T>() where T : Page
        {
            var type = typeof(T);
            for (int i = 0; i < Pages.Length; i++)
            {
                // The match is on exact type, so a page of a subclass of T isn't found. If nothing
                // matches, an InvalidOperationException is thrown.
                if (Pages[i].GetType() == type)
                    return Pages[i] as T;
            }
            throw new InvalidOperationException("Invalid page of type " + type.FullName);
        }

        /// <summary>
        /// Shows the page UI.
        /// </summary>
        /// <typeparam name="T">The page type.</typeparam>
        public void ShowPage<T>() where T : Page
        {
            var type = typeof(T);
            for (int i = 0; i < Pages.Length; i++)
            {
                if (Pages[i].GetType() == type)
                {
                    ShowPage(Pages[i]);
                    return;
                }
            }
            // Unlike GetPage, an unknown type only gets logged, and the current page stays.
            Logger.Instance.Write("Unknown page type" + type.FullName);
        }

        public void ShowPage(UI.Page page)
        {
            // Showing the page that is already current skips the swap and the repaint.
            // Invalidate(true) also repaints child controls.
            if (_currentPage != page)
            {
                if (_currentPage != null)
                    _pagePanel.Controls.Remove(_currentPage);
                _currentPage = page;
                if (_currentPage != null)
                    _pagePanel.Controls.Add(_currentPage);
                Invalidate(true);
            }
        }
    }
}
