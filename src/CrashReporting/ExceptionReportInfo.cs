/*
 * Holds the data for one report as public mutable fields. The constructor sets the exception,
 * whether it came from a crash, and the application name and version from the entry assembly's
 * name. ExceptionReportGenerator fills in the date, user, machine and region. Clear nulls only the
 * string fields, leaving the exception, date and assembly.
 */
using System;
using System.Reflection;

namespace FlaxClient.CrashReporting
{
    /// <summary>
    /// Encapsulates all settings used for an exception report.
    /// </summary>
    internal class ExceptionReportInfo
    {
        public Exception Exception;
        public bool CrashedByException;
        public string AppName, AppVersion, RegionInfo;
        public string MachineName;
        public string UserName;
        public DateTime ExceptionDate;
        public Assembly AppAssembly;

        internal ExceptionReportInfo(Exception exception, bool crashedByException)
        {
            Exception = exception;
            CrashedByException = crashedByException;
            AppAssembly = Assembly.GetEntryAssembly();
            var assemblyName = AppAssembly.GetName();
            AppVersion = assemblyName.Version.ToString();
            AppName = assemblyName.Name;
        }

        /// <summary>
        /// Clears sensitive data to be cautious.
        /// </summary>
        public void Clear()
        {
            AppName = AppVersion = RegionInfo = MachineName = UserName = null;
        }
    }
}
