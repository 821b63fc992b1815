/*
 * Builds the plain-text crash report. The constructor stamps the given ExceptionReportInfo with
 * the current time, user, machine and UI culture, and runs two system-information queries right
 * away, trimming each to a fixed set of properties. CreateCrashReport then turns that state into
 * three bracketed sections, using ExceptionHierarchyToString for the exception chain. Because the
 * queries run in the constructor, creating the generator already performs the lookups even if no
 * report is written.
 */
using System;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using FlaxClient.CrashReporting.SystemInfo;

namespace FlaxClient.CrashReporting
{
    /// <summary>
    /// Generates an exception report.
    /// </summary>
    internal class ExceptionReportGenerator
    {
        /// <summary>
        /// Passed in by the caller and changed by the constructor, so the caller's instance also
        /// holds the filled-in fields.
        /// </summary>
        private readonly ExceptionReportInfo _reportInfo;
        private readonly List<SysInfoResult> _sysInfoResults;

        public ExceptionReportGenerator(ExceptionReportInfo reportInfo)
        {
            _reportInfo = reportInfo;
            // Time of report creation, not of the throw; the report prints it in the current
            // culture's short date and time formats.
            _reportInfo.ExceptionDate = DateTime.Now;
            _reportInfo.UserName = Environment.UserName;
            _reportInfo.MachineName = Environment.MachineName;
            _reportInfo.RegionInfo = System.Windows.Forms.Application.CurrentCulture.DisplayName;

            // ExceptionReportInfo normally sets this from the entry assembly already; this fills
            // it only while it is still null, trying the entry assembly first and then the calling
            // assembly.
            if (_reportInfo.AppAssembly == null)
                _reportInfo.AppAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();

            var qm = new SysInfoRetriever();

            // Capacity 2 matches the two queries. Filter keeps only child lines that contain a
            // listed name followed by ' = '; for example, a line containing 'Version = ' survives
            // the operating-system filter, while other properties are dropped.
            _sysInfoResults = new List<SysInfoResult>(2)
                {
                    qm.Retrieve(SysInfoQueries.OperatingSystem).Filter(new[] { "CodeSet", "CurrentTimeZone", "FreePhysicalMemory", "OSArchitecture", "OSLanguage", "Version" }),
                    qm.Retrieve(SysInfoQueries.Machine).Filter(new[] { "Machine", "UserName", "TotalPhysicalMemory", "Manufacturer", "Model" })
                };
        }

        /// <summary>
        /// Generates the report.
        /// </summary>
        public StringBuilder CreateCrashReport()
        {
            var sysInfoResults = GetSystemInfoResults();
            var sb = new StringBuilder(8192);

            // "General Info" section
            sb.AppendLine("[General Info]");
            sb.AppendLine();
            sb.AppendLine("Application: " + _reportInfo.AppName);
            sb.AppendLine("Version:     " + _reportInfo.AppVersion);
            sb.AppendLine("Region:      " + _reportInfo.RegionInfo);
            sb.AppendLine("Machine:     " + _reportInfo.MachineName);
            sb.AppendLine("User:        " + _reportInfo.UserName);
            sb.AppendLine("Date: " + _reportInfo.ExceptionDate.ToShortDateString());
            sb.AppendLine("Time: " + _reportInfo.ExceptionDate.ToShortTimeString());
            sb.AppendLine();
            sb.AppendLine();
            // "Exception Info" or "Error Info" section
            if (_reportInfo.CrashedByException)
            {
                sb.AppendLine("[Exception Info]");
                sb.AppendLine();
                sb.AppendLine(ExceptionHierarchyToString(_reportInfo.Exception));
            }
            else
            {
                sb.AppendLine("[Error Info]");
                sb.AppendLine();
                sb.AppendLine(_reportInfo.Exception.Message);
            }
            sb.AppendLine();
            sb.AppendLine();

            // "System Info" section
            sb.AppendLine("[System Info]");
            sb.AppendLine();
            // For each result, its name is printed, then every node with '- ', and under every
            // node the nodes of all child results with '-- '. With two nodes and one child of
            // three lines, the same three '-- ' lines appear under each node.
            foreach (var cur in sysInfoResults)
            {
                sb.AppendLine(cur.Name);
                foreach (var n in cur.Nodes)
                {
                    sb.AppendLine("- " + n);
                    foreach (var rs in cur.ChildResults)
                        foreach (var on in rs.Nodes)
                            sb.AppendLine("-- " + on);
                }
                sb.AppendLine();
            }
            sb.AppendLine();

            return sb;
        }

        /// <summary>
        /// Gets a string containing every exception in the hierarchy, each with the message and stack trace attached.
        /// </summary>
        internal static string ExceptionHierarchyToString(Exception exception)
        {
            // Walks the InnerException chain; a null argument gives an empty string.
            var currentException = exception;
            var sb = new StringBuilder();
            var nestLevel = 0;
            while (currentException != null)
            {
                // Post-increment: the first pass compares 0 and prints the top-level header; the
                // second compares 1, leaves nestLevel at 2 and prints 'Inner Exception 1'.
                if (nestLevel++ == 0)
                    sb.AppendLine("Top-level Exception");
                else
                    sb.AppendLine("Inner Exception " + (nestLevel - 1));
                sb.AppendLine("Type:        " + currentException.GetType());
                sb.AppendLine("Message:     " + currentException.Message);
                sb.AppendLine("Source:      " + currentException.Source);
                // StackTrace is null for an exception that was never thrown, so the line is
                // skipped then.
                if (currentException.StackTrace != null)
                    sb.AppendLine("Stack Trace: " + currentException.StackTrace.Trim());
                sb.AppendLine();
                currentException = currentException.InnerException;
            }
            // TrimEnd drops the blank line left after the last exception.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Returns a read-only wrapper over the list built in the constructor, so callers can't add
        /// or remove results.
        /// </summary>
        internal IList<SysInfoResult> GetSystemInfoResults()
        {
            return _sysInfoResults.AsReadOnly();
        }
    }
}
