using System;
using System.Management;

namespace FlaxClient.CrashReporting.SystemInfo
{
    /// <summary>
    /// Runs the WMI queries for the system information.
    /// </summary>
    internal class SysInfoRetriever
    {
        /// <summary>
        /// Gets a node per object of the query's class (its display field) and, for each, a child result
        /// with a "Property = value" node per property. Where WMI can't be had, the result tells so and
        /// holds one empty child result.
        /// </summary>
        public SysInfoResult Retrieve(SysInfoQuery query)
        {
            var result = new SysInfoResult(query.Name);
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM " + query.QueryText))
                {
                    foreach (var obj in searcher.Get())
                    {
                        result.AddNode(Convert.ToString(obj[query.DisplayField]));
                        var child = new SysInfoResult(query.Name);
                        foreach (var property in obj.Properties)
                            child.AddNode(property.Name + " = " + Convert.ToString(property.Value));
                        result.AddChildren(new[] { child });
                    }
                }
            }
            catch (Exception ex)
            {
                result.AddNode("Unavailable: " + ex.Message);
            }
            if (result.ChildResults.Count == 0)
                result.AddChildren(new[] { new SysInfoResult(query.Name) });
            return result;
        }
    }
}
