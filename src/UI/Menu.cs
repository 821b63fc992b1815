/*
 * Left side menu that paints its own content: a logo, then one 44 px row per main-window page,
 * then a login strip at the bottom. OnPaint and OnMouseDown compute the same layout separately, so
 * any change to the sizes must be made in both. Mouse movement triggers a repaint to show hover
 * states. Clicks switch pages or open the account menu or login.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FlaxClient.Engine;
using FlaxClient.Properties;
using FlaxClient.Utilities;
using Resources = FlaxClient.Properties.Resources;

namespace FlaxClient.UI
{
    internal sealed class Menu : UserControl
    {
        /// <summary>
        /// Suppresses focus and keyboard cue drawing on the update button.
        /// </summary>
        private class UpdateButton : Button
        {
            protected override bool ShowKeyboardCues => false;
            protected override bool ShowFocusCues => false;
        }

        public Menu()
        {
            // Custom painting with double buffering keeps the continuous repaints on mouse move
            // from flickering.
            SetStyle(
                ControlStyles.UserPaint |
                ControlStyles.ResizeRedraw |
                ControlStyles.Selectable |
                ControlStyles.UserMouse |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);

            Dock = DockStyle.Left;
            BackColor = Style.SecondaryColor;
            Width = 220;
        }

        public void ShowUpdateButton()
        {
            // With Height 600, the button's top is 600-28-8-24 = 540, just above the 24 px login
            // strip. The bottom anchor keeps it there when the menu resizes.
            int padding = 8;
            int bh = 28;
            var button = new UpdateButton
            {
                Parent = this,
                Text = "Update Flax Launcher",
                FlatStyle = FlatStyle.Flat,
                BackColor = Style.HighlightColor,
                ForeColor = Style.TextPrimaryColor,
                Location = new Point(padding, Height - bh - padding - 24),
                Size = new Size(Width - 2 * padding, bh),
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            button.Click += OnButtonClick;
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            var button = (Button)sender;
            // Hiding and disabling the button prevents a second click from starting another
            // update.
            button.Visible = false;
            button.Enabled = false;

            LauncherUpdateManager.Instance.StartUpdate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Repaints so the hover highlight clears when the cursor leaves the menu.
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Must match OnPaint. At width 220 the logo is 172 px square from y=4, so rows start
            // at y=216. A click at y=270 falls in the second row (260 to 303).
            int width = Width;
            int iconPadding = 24;
            int iconPaddingTop = 4;
            var logoRect = new Rectangle(iconPadding, iconPaddingTop, width - 2 * iconPadding, width - 2 * iconPadding);
            int itemHeight = 44;
            var itemRect = new Rectangle(0, logoRect.Bottom + 40, width, itemHeight);

            var mainWindow = Client.Instance.MainWindow;
            // Uses the current cursor position, converted to client coordinates, just as OnPaint
            // does.
            Point mousePos = PointToClient(MousePosition);
            for (int i = 0; i < mainWindow.Pages.Length; i++)
            {
                var page = mainWindow.Pages[i];
                if (itemRect.Contains(mousePos))
                {
                    mainWindow.ShowPage(page);
                    break;
                }
                itemRect.Y += itemHeight;
            }

            // Login
            var username = UpdateManager.Instance.EngineUser.Username;
            // The login strip spans y from Height-24 to Height-4, the same rectangle OnPaint draws
            // into.
            var bottomRect = new RectangleF(0.0f, Height - 24, Width, 20.0f);
            if (bottomRect.Contains(mousePos))
            {
                // A logged-in user gets a context menu at the click point; otherwise the login
                // view is shown.
                if (!string.IsNullOrEmpty(username))
                {
                    var menu = new ContextMenu();
                    menu.MenuItems.Add("Profile", OnProfileClick);
                    menu.MenuItems.Add("Logout", OnLogoutClick);
                    // The file-extension option only appears while the shell integration is not
                    // registered.
                    if (!ShellIntegration.IsRegistered)
                        menu.MenuItems.Add("Register file extensions", OnRegisterFileExtensionsClick);
                    menu.Show(this, e.Location);
                }
                else
                {
                    Client.Instance.MainWindow.ShowLogin();
                }
            }
        }

        private void OnProfileClick(object sender, EventArgs e)
        {
            var storePage = Client.Instance.MainWindow.GetPage<StorePage>();
            Client.Instance.MainWindow.ShowPage(storePage);
            // The store page is shown first, then navigated to the profile URL.
            storePage.OpenPage(Constants.FrontendUrl + "/user/profile");
        }

        private void OnLogoutClick(object sender, EventArgs e)
        {
            // Sign out from the website too
            var storePage = Client.Instance.MainWindow.GetPage<StorePage>();
            Client.Instance.MainWindow.ShowPage(storePage);
            storePage.OpenPage(Constants.FrontendUrl + "/user/logout");

            // Show login modal
            System.Threading.Tasks.Task.Run(() =>
            {
                // The wait runs on a pool thread, so the UI thread stays free while the logout
                // page loads. The login is then shown through InvokeOnUiThreadIfRequired.
                System.Threading.Thread.Sleep(400);
                Tools.InvokeOnUiThreadIfRequired(Client.Instance.MainWindow, Client.Instance.MainWindow.ShowLogin);
            });
        }

        private void OnRegisterFileExtensionsClick(object sender, EventArgs e)
        {
            ShellIntegration.RegisterFileExtensions();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Note: it updates continuously (mouse position)

            var graphics = e.Graphics;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            int width = Width;
            int iconPadding = 24;
            int iconPaddingTop = 4;
            var logoRect = new Rectangle(iconPadding, iconPaddingTop, width - 2 * iconPadding, width - 2 * iconPadding);
            graphics.DrawImage(Resources.Logo_Icon_256, logoRect);
            int itemHeight = 44;
            var itemRect = new Rectangle(0, logoRect.Bottom + 40, width, itemHeight);
            // The text rectangle shares each row's Y but starts 12 px in, giving the labels a left
            // margin.
            var itemTextRect = new Rectangle(12, logoRect.Bottom + 40, width, itemHeight);

            var mainWindow = Client.Instance.MainWindow;
            Point mousePos = PointToClient(MousePosition);
            for (int i = 0; i < mainWindow.Pages.Length; i++)
            {
                var page = mainWindow.Pages[i];
                // The active page gets the background fill and a 4 px accent bar. A hover
                // highlight is drawn only on inactive rows.
                bool isActive = page == mainWindow.CurrentPage;
                bool isHovered = itemRect.Contains(mousePos);

                if (isActive)
                {
                    graphics.FillRectangle(Style.BackgroundBrush, itemRect);
                    graphics.FillRectangle(Style.PrimaryBrush, new Rectangle(0, itemRect.Y, 4, itemHeight));
                }
                else if (isHovered)
                {
                    graphics.FillRectangle(Style.HighlightBrush, itemRect);
                }

                graphics.DrawString(page.Text, Style.FontLarge, isActive ? Style.TextPrimaryBrush : Style.TextSecondaryBrush, itemTextRect, Style.FormatLeftMiddle);
                // HasNotification is evaluated on every paint, so for the engine page this is a
                // scan of the version list per repaint.
                if (page.HasNotification)
                {
                    graphics.DrawImage(Resources.start_icon_32, new Rectangle(Width - 20, itemTextRect.Y + 2, 16, 16));
                }

                itemRect.Y += itemHeight;
                itemTextRect.Y += itemHeight;
            }

            // Login
            var username = UpdateManager.Instance.EngineUser.Username;
            bool loggedIn = !string.IsNullOrEmpty(username);
            var bottomRect = new RectangleF(0.0f, Height - 24, Width, 20.0f);
            // The strip text switches to the primary brush while the cursor is over it.
            var bottomBrush = bottomRect.Contains(mousePos) ? Style.TextPrimaryBrush : Style.TextInActiveBrush;
            if (loggedIn)
            {
                // The greeting is centered and the "+" is right-aligned within the same rectangle.
                graphics.DrawString("Hey " + username + "!", Style.FontSmall, bottomBrush, bottomRect, Style.FormatCenterMiddle);
                graphics.DrawString("+", Style.FontSmall, bottomBrush, bottomRect, Style.FormatRightMiddle);
            }
            else
            {
                graphics.DrawString("Login", Style.FontSmall, bottomBrush, bottomRect, Style.FormatCenterMiddle);
            }
        }
    }
}
