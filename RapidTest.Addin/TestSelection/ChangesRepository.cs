/*
 * Keeps the code changes recorded since the last run, skipping any change that already equals one
 * in the list. It can save them to XML and restore them from it. AddChanges writes each change
 * under a new CodeChanges element, and ParseChanges rebuilds the list from MethodChange and
 * TestChange elements at any depth.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EnvDTE80;
using RapidTest.Addin.CodeChanges;

namespace RapidTest.Addin.TestSelection
{
    internal class ChangesRepository
    {
        private readonly DTE2 _ApplicationObject;
        private List<ICodeChange> _CodeChanges;

        public ChangesRepository(DTE2 dte)
        {
            _ApplicationObject = dte;
            _CodeChanges = new List<ICodeChange>();
        }

        public IEnumerable<ICodeChange> GetChanges()
        {
            return _CodeChanges;
        }

        public void AddCodeChange(ICodeChange change)
        {
            if(!_CodeChanges.Contains(change))
            {
                _CodeChanges.Add(change);
            }
        }

        public void Clear()
        {
            _CodeChanges.Clear();
        }

        public void AddChanges(XElement root)
        {
            var changesElement = new XElement("CodeChanges");
            foreach (ICodeChange change in _CodeChanges)
            {
                var changeElement = change.CreateChangeElement();
                changesElement.Add(changeElement);
            }

            root.Add(changesElement);
        }

        public void ParseChanges(XElement changesElement)
        {
            // The old list is replaced, not merged. After a reload, all method changes come before
            // all test changes whatever their saved order, and no duplicate check is made.
            _CodeChanges = changesElement.Descendants("MethodChange").Select(change => new MethodChange(change)).Cast<ICodeChange>().ToList();
            List<ICodeChange> testChanges = changesElement.Descendants("TestChange").Select(change => new TestChange(change)).Cast<ICodeChange>().ToList();

            _CodeChanges.AddRange(testChanges);
        }
    }
}
