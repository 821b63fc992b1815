/*
 * Tree of report lines: a name, its own node strings and nested child results.
 */
using System.Collections.Generic;
using System.Linq;

namespace FlaxClient.CrashReporting.SystemInfo
{
    /// <summary>
    /// Holds the results of one ManagementQuery.
    /// </summary>
    internal class SysInfoResult
    {
        private readonly string _name;
        private readonly List<string> _nodes;
        private readonly List<SysInfoResult> _childResults;

        public SysInfoResult(string name)
        {
            _name = name;
            _nodes = new List<string>();
            _childResults = new List<SysInfoResult>();
        }

        public void AddNode(string node)
        {
            _nodes.Add(node);
        }

        public void AddChildren(IEnumerable<SysInfoResult> children)
        {
            ChildResults.AddRange(children);
        }

        public List<string> Nodes => _nodes;

        private void Clear()
        {
            _nodes.Clear();
        }

        private void AddRange(IEnumerable<string> nodes)
        {
            _nodes.AddRange(nodes);
        }

        public string Name => _name;

        public List<SysInfoResult> ChildResults => _childResults;

        /// <summary>
        /// Rewrites the first child's nodes in place and returns this, so it can chain after a
        /// retrieval. It needs at least one child; on an empty ChildResults it throws. Each node is
        /// paired with every filter, so a node matching two filters is kept twice. Kept nodes stay
        /// in their original order.
        /// </summary>
        public SysInfoResult Filter(string[] filterStrings)
        {
            var strings = ChildResults[0].Nodes
                .SelectMany(node => filterStrings, (node, filter) => new { node, filter })
                .Where(a => a.node.Contains(a.filter + " = "))
                .Select(a => a.node)
                .ToList();

            ChildResults[0].Clear();
            ChildResults[0].AddRange(strings);

            return this;
        }
    }
}
