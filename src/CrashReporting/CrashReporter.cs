using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace FlaxClient.CrashReporting
{
    /// <summary>
    /// Crash reporter that can create a report and display it to the user.
    /// </summary>
    public static class CrashReporter
    {
        /// <summary>
        /// Set by the first reported exception. Any later exception goes straight to termination.
        /// </summary>
        private static bool _hadError;

        /// <summary>
        /// Attaches event handlers for taking over exception handling.
        /// </summary>
        public static void Attach()
        {
            _hadError = false;
            // ThreadException covers Windows Forms UI threads, and UnhandledException covers every
            // other thread.
            Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += currentDomain_UnhandledException;
        }

        private static void currentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A thrown object that is not an Exception casts to null and is ignored.
            handleException(e.ExceptionObject as Exception);
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            handleException(e.Exception);
        }

        private static void handleException(Exception ex)
        {
            // Prevent crash infinite loop on deadlock due to the lack of threadsafe in AppDomain.CurrentDomain.UnhandledException or Application.ThreadException
            if (ex == null)
                return;
            if (_hadError)
            {
                try
                {
                    Process.GetCurrentProcess().Kill();
                }
                catch
                {
                }
                // If Kill throws, this loop stops the thread from going on.
                while (true)
                {
                }
            }
            // Set before the report is built, so a failure while reporting counts as the second
            // exception.
            _hadError = true;

            try
            {
                var report = new ExceptionReportGenerator(new ExceptionReportInfo(ex, true)).CreateCrashReport();
                // The log is overwritten each time, so only the latest crash is kept.
                File.WriteAllText(Path.Combine(Constants.CacheFolderPath, "FlaxCrashLog.txt"), report.ToString());

                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception)
            {
                // Ignored
            }
            finally
            {
                // Exit and then Kill, so the process ends even if writing or the message box
                // failed.
                Application.Exit();
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
