/*
 * Base for fixed-border dialog forms. The constructor applies the shared look, then fits the
 * client area to the requested size within the main window's screen. Subclasses call
 * RegisterJsObject to expose .NET objects to pages in an embedded Chromium browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using FlaxClient.Properties;

namespace FlaxClient.UI
{
    internal abstract class DialogBase : Form
    {
        protected DialogBase(Size size)
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            StartPosition = FormStartPosition.CenterParent;
            SizeGripStyle = SizeGripStyle.Hide;
            MaximizeBox = false;
            MinimizeBox = false;
            BackColor = Style.BackgroundColor;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Resources.Icon;

            var workingSize = Screen.GetWorkingArea(Client.Instance.MainWindow);
            // Each side is capped at the working area minus 20 px: an 800x900 request on a
            // 1280x700 working area becomes 800x680, and the dialog then centers on the screen.
            var finalSize = new Size(Math.Min(workingSize.Width - 20, size.Width), Math.Min(workingSize.Height - 20, size.Height));
            ClientSize = finalSize;
            if (size != finalSize)
                StartPosition = FormStartPosition.CenterScreen;
        }

        protected void RegisterJsObject(ChromiumWebBrowser browser, string name, object obj)
        {
            // Legacy binding is enabled first, then the object is registered with isAsync set to
            // false.
            browser.JavascriptObjectRepository.Settings.LegacyBindingEnabled = true;
            browser.JavascriptObjectRepository.Register(name, obj, false, BindingOptions.DefaultBinder);
        }
    }
}
