/*
 * Tests ChangesRepository as a set of code changes: AddCodeChange stores a change, GetChanges
 * returns what is stored and Clear empties it. Adding a second MethodChange for the same class and
 * method leaves only the first in the repository.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.Descriptors;
using RapidTest.Addin.TestSelection;
using RapidTest.Addin.CodeChanges;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests.SolutionAnalyzerTests
{
    [TestClass]
    public class ChangesRepositoryTests
    {
        [TestMethod]
        public void Clear_Always_CodeChangesAreEmpty()
        {
            // The constructor argument is passed as null; these tests use only AddCodeChange,
            // Clear and GetChanges.
            ChangesRepository repository = new ChangesRepository(null);
            repository.AddCodeChange(new MethodChange(new MethodDescriptor("class", "method")));

            repository.Clear();

            var result = repository.GetChanges();

            // ToList turns the returned sequence into an ICollection that CollectionAssert can
            // compare.
            CollectionAssert.AreEquivalent(new List<ICodeChange>(), result.ToList());
        }

        [TestMethod]
        public void AddCodeChange_GivenNewCodeChange_AddedToList()
        {
            ChangesRepository repository = new ChangesRepository(null);

            var codeChange = new MethodChange(new MethodDescriptor("class", "method"));

            repository.AddCodeChange(codeChange);

            var result = repository.GetChanges();
            var expected = new List<ICodeChange>() { codeChange };

            // The as cast yields null if GetChanges returns something that is not an ICollection,
            // which would make the assertion fail.
            CollectionAssert.AreEquivalent(expected, result as ICollection);
        }

        [TestMethod]
        public void AddCodeChange_GivenExistingCodeChange_NotAddedToList()
        {
            ChangesRepository repository = new ChangesRepository(null);

            var codeChange = new MethodChange(new MethodDescriptor("class", "method"));

            repository.AddCodeChange(codeChange);

            var codeChange2 = new MethodChange(new MethodDescriptor("class", "method")); // new but should be contained in repository

            repository.AddCodeChange(codeChange2);

            var result = repository.GetChanges();
            // Duplicates are matched by value, not by reference, so the expected list holds only
            // the first instance.
            var expected = new List<ICodeChange>() { codeChange };

            CollectionAssert.AreEquivalent(expected, result as ICollection);
        }
    }
}
