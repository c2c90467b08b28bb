/*
 * Remembers the last known set of test cases and saves and restores it as XML. On each update it
 * reports which tests appeared and which disappeared since the previous set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using RapidTest.Addin.Descriptors;

namespace RapidTest.Addin.TestSelection
{
	class ExistingTestsManager
	{
		IEnumerable<TestCaseDescriptor> _Tests = new List<TestCaseDescriptor>();

		public XElement ToXml()
		{
			var root = new XElement("ExistingTests");
			foreach (TestCaseDescriptor t in _Tests)
			{
				var test = t.CreateTestElement();
				root.Add(test);
			}
			return root;
		}

		public void FromXml(XElement elem)
		{
			// Descendants matches Test elements at any depth, and ToList reads them once.
			var tests = from test in elem.Descendants("Test")
						select TestCaseDescriptor.
							CreatDescriptorFromElement(test);
			_Tests = tests.ToList();
		}

		public void UpdateExistingTests(IEnumerable<TestCaseDescriptor> currentTests, out IEnumerable<TestCaseDescriptor> newTests, out IEnumerable<TestCaseDescriptor> removedTests)
		{
			// Both diffs must run before _Tests is replaced. For a stored {A,B} and current {B,C},
			// they give new {C} and removed {A}, using Contains with the descriptor's default
			// equality.
			newTests = GetNewTests(currentTests);
			removedTests = GetRemovedTests(currentTests);

			// Stores the caller's sequence itself, not a copy.
			_Tests = currentTests;
		}

		private IEnumerable<TestCaseDescriptor> GetNewTests(IEnumerable<TestCaseDescriptor> currentTests)
		{
			var newTests = new List<TestCaseDescriptor>();
			foreach (var t in currentTests)
			{
				if (!_Tests.Contains(t))
					newTests.Add(t);
			}
			return newTests;
		}

		private IEnumerable<TestCaseDescriptor> GetRemovedTests(IEnumerable<TestCaseDescriptor> currentTests)
		{
			var removedTests = new List<TestCaseDescriptor>();
			foreach (var t in _Tests)
			{
				if (!currentTests.Contains(t))
					removedTests.Add(t);
			}
			return removedTests;
		}
	}
}
