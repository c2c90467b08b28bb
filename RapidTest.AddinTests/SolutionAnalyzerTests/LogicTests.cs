/*
 * Prepares tests for Logic by replacing its collaborators with Typemock fakes: a runner proxy, an
 * NUnit result parser, a test selector and an IDE output handler.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock;
using TypeMock.ArrangeActAssert;
using RapidTest.Addin.DTEEventHandlers;
using RapidTest.Addin.CodeChanges;
using RapidTest.Addin.TestSelection;
using RapidTest.Addin.IDEOutput;
using RapidTest.Addin.TestRunners;

namespace RapidTest.AddinTests.SolutionAnalyzerTests
{
    [TestClass]
    public class LogicTests
    {
        private NUnitRunnerProxy _fakeRunner;

        private RapidTest.Addin.ResultParsers.NUnitResultParser _fakeResultParser;

        private TestSelector _fakeTestSelector;

        private VSIdeHandler _fakeIdeoutput;

        private Logic _target;

        [TestInitialize]
        public void setup()
        {
            // Each fake is created anew per test, since TestInitialize runs before every test
            // method.
            _fakeRunner = Isolate.Fake.Instance<NUnitRunnerProxy>();
            _fakeResultParser = Isolate.Fake.Instance<RapidTest.Addin.ResultParsers.NUnitResultParser>();
            _fakeTestSelector = Isolate.Fake.Instance<TestSelector>();
            _fakeIdeoutput = Isolate.Fake.Instance<VSIdeHandler>();

            // Swap.NextInstance makes the next construction of each type, anywhere in the code
            // under test, return the matching fake, so the swaps must be set before Logic creates
            // those objects.
            TypeMock.ArrangeActAssert.Isolate.Swap.NextInstance<NUnitRunnerProxy>().With(_fakeRunner);
            TypeMock.ArrangeActAssert.Isolate.Swap.NextInstance<RapidTest.Addin.ResultParsers.NUnitResultParser>().With(_fakeResultParser);
            TypeMock.ArrangeActAssert.Isolate.Swap.NextInstance<TestSelector>().With(_fakeTestSelector);
            TypeMock.ArrangeActAssert.Isolate.Swap.NextInstance<VSIdeHandler>().With(_fakeIdeoutput);
        }
    }
}
