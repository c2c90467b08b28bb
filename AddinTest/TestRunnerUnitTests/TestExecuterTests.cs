/*
 * Unit tests for TestExecuter, run under Typemock Isolator. Before each test, CreateFakes arranges
 * for the next NUnitRunner and XmlResultWriter constructed anywhere to be replaced by fakes, so
 * the executer built inside the test never runs real tests or writes real files. The
 * Register/UnRegister tests read Program._lastClientLeft, a static wait handle, to see whether
 * removing a registration signalled that the last client has gone.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NUnit.Util;
using RapidTest.Addin.Descriptors;
using RapidTest.TestRunner;
using TypeMock.ArrangeActAssert;

namespace RapidTest.TestRunnerUnitTests
{
    [Isolated]
    [TestClass]
    public class TestExecuterTests
    {
        NUnitRunner _FakeRunner;
        XmlResultWriter _FakeWriter;

        [TestInitialize]
        public void CreateFakes()
        {
            _FakeRunner = CreateFakeRunner();
            _FakeWriter = CreatFakeXmlResultWriter();
        }

        /// <summary>
        /// There is no assertion: the test passes as long as running an empty descriptor array
        /// throws nothing.
        /// </summary>
        [TestMethod]
        public void RunTests_GivenNoTests_ReturnEmptyString()
        {
            //Assign
            
            TestExecuter tr = new TestExecuter();

            //Act
            tr.RunTests(new TestCaseDescriptor[0]);
        }


        [TestMethod]
        public void UnRegister_LastGuid_IssueClose()
        {
            //Arrange
            Guid pid = new Guid();
            var testExecuter = new TestExecuter();
            testExecuter.Register(pid);
            testExecuter.UnRegister(pid);
            //Assert
            var isClosing = Program._lastClientLeft.WaitOne(0);
            Assert.IsTrue(isClosing);

        }

        [TestMethod]
        public void UnRegister_OneGuidoutofTwo_DoesNotIssueClose()
        {
            //Arrange
            Guid pid1 = new Guid();
            Guid pid2 = new Guid();
            var testExecuter = new TestExecuter();
            testExecuter.Register(pid1);
            testExecuter.Register(pid2);
            testExecuter.UnRegister(pid2);
            //Assert
            bool isClosing = Program._lastClientLeft.WaitOne(0);
            Assert.IsFalse(isClosing);

            // Removes the remaining registration once the assertion has been made.
            testExecuter.UnRegister(pid1);
        }

        static NUnitRunner CreateFakeRunner()
        {
            var fakeRunner = Isolate.Fake.Instance<NUnitRunner>();
            // The swap applies only to the next `new NUnitRunner()`, so it must be set up before
            // the TestExecuter under test is created.
            Isolate.Swap.NextInstance<NUnitRunner>().With(fakeRunner);
            return fakeRunner;
        }

        XmlResultWriter CreatFakeXmlResultWriter()
        {
            var fakeRunner = Isolate.Fake.Instance<XmlResultWriter>();
            Isolate.Swap.NextInstance<XmlResultWriter>().With(fakeRunner);
            return fakeRunner;
        }
    }
}
