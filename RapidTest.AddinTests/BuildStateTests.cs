/*
 * Checks how a Typemock fake of the Visual Studio automation object reports build state: each test
 * fakes DTE2, arranges the chained Solution.SolutionBuild.BuildState call to report a build in
 * progress, then reads either that property or LastBuildInfo from the same fake.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.ArrangeActAssert;
using Solution = EnvDTE.Solution;

namespace RapidTest.AddinTests
{
    [TestClass, Isolated]
    public class BuildStateTests
    {
        [TestMethod]
        public void DTEBuildState_4WhenBuilding_ReturnBuilding2()
        {
            DTE2 fakeDte = Isolate.Fake.Instance<DTE2>();

            // Arranging the whole chain lets Isolator supply fake Solution and SolutionBuild
            // objects along the way, so no real IDE is needed.
            Isolate.WhenCalled(() => fakeDte.Solution.SolutionBuild.BuildState).WillReturn(vsBuildState.vsBuildStateInProgress);

            vsBuildState q = fakeDte.Solution.SolutionBuild.BuildState;

            Assert.AreEqual(vsBuildState.vsBuildStateInProgress, q);
        }

        [TestMethod]
        public void DTEBuildState_5WhenBuilding_ReturnBuilding()
        {
            DTE2 fakeDte = Isolate.Fake.Instance<DTE2>();

            Isolate.WhenCalled(() => fakeDte.Solution.SolutionBuild.BuildState).WillReturn(vsBuildState.vsBuildStateInProgress);
            int result = fakeDte.Solution.SolutionBuild.LastBuildInfo;
        }

        [TestMethod]
        public void DTEBuildState_7WhenBuilding_ReturnBuilding()
        {
            DTE2 fakeDte = Isolate.Fake.Instance<DTE2>();

            Isolate.WhenCalled(() => fakeDte.Solution.SolutionBuild.BuildState).WillReturn(vsBuildState.vsBuildStateInProgress);
            int result = fakeDte.Solution.SolutionBuild.LastBuildInfo;

            // Only BuildState was arranged, so the test expects the unarranged int LastBuildInfo
            // to come back as 0.
            Assert.AreEqual(0, result);
        }

    }
}
