/*
 * Immutable description of one system-information query: a display name for the report, the query
 * text, and which field labels each result row, 'Name' when the flag is set and 'Caption'
 * otherwise.
 */
namespace FlaxClient.CrashReporting.SystemInfo
{
    /// <summary>
    /// WMI query generator for asking information about computer
    /// </summary>
    internal class SysInfoQuery
    {
        private readonly string _name;
        private readonly bool _useNameAsDisplayField;
        private readonly string _queryText;

        public SysInfoQuery(string name, string query, bool useNameAsDisplayField)
        {
            _name = name;
            _useNameAsDisplayField = useNameAsDisplayField;
            _queryText = query;
        }

        public string QueryText => _queryText;

        public string DisplayField => _useNameAsDisplayField ? "Name" : "Caption";

        public string Name => _name;
    }
}
