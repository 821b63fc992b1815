/*
 * Base tab control that fills its parent. RefreshMenu queues a repaint of the main window's menu
 * with BeginInvoke, so any thread can call it, and it does nothing before the main window exists.
 */
using System;
using System.Windows.Forms;

namespace FlaxClient.UI
{
    internal abstract class Page : UserControl
    {
        public virtual bool HasNotification => false;

        protected Page()
        {
            Dock = DockStyle.Fill;
        }

        public void RefreshMenu()
        {
            if (Client.Instance.MainWindow == null)
                return;

            var menu = Client.Instance.MainWindow.MenuControl;
            menu.BeginInvoke(new Action(menu.Invalidate));
        }

        public virtual void OnClose()
        {
        }
    }
}
