namespace FlaxClient.CrashReporting.SystemInfo
{
    /// <summary>
    /// "WMI" queries to retrieve system information.
    /// </summary>
    internal static class SysInfoQueries
    {
        public static readonly SysInfoQuery OperatingSystem = new SysInfoQuery("Operating System", "Win32_OperatingSystem", false);
        /// <summary>
        /// The last argument picks the display field: "Name" for the computer system and "Caption"
        /// for the operating system.
        /// </summary>
        public static readonly SysInfoQuery Machine = new SysInfoQuery("Machine", "Win32_ComputerSystem", true);
    }
}
