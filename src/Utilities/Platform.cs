using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace FlaxClient.Utilities
{
    /// <summary>
    /// Access to the system's processes.
    /// </summary>
    internal static class Platform
    {
        /// <summary>
        /// Gets the running processes.
        /// </summary>
        public static IEnumerable<Process> GetProcesses()
        {
            return Process.GetProcesses();
        }

        /// <summary>
        /// Reads a property of the process, or gives the default when the process has exited or denies access.
        /// </summary>
        public static T ProcessProperty<T>(Process process, Func<Process, T> selector)
        {
            try
            {
                return selector(process);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is Win32Exception || ex is NotSupportedException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Brings the main window of the process to the front.
        /// </summary>
        public static void FocusMainWindow(Process process)
        {
            var handle = ProcessProperty(process, x => x.MainWindowHandle);
            if (handle != IntPtr.Zero)
                Tools.SetForegroundWindow(handle);
        }
    }
}
