// Stand-in for NUnit 2's NUnit.Core.Filters.SimpleNameFilter: selects tests by full name.
using System.Collections.Generic;

namespace NUnit.Core.Filters
{
    /// <summary>Passes the tests whose full names (Namespace.Class.Method) it was given.</summary>
    public class SimpleNameFilter
    {
        private readonly List<string> _names = new List<string>();

        public void Add(string name)
        {
            if (!_names.Contains(name))
                _names.Add(name);
        }

        public string[] Names
        {
            get { return _names.ToArray(); }
        }
    }
}
