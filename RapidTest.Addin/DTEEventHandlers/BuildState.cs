/*
 * Reduces the solution build state to success or failure. A build that has not finished, or whose
 * last run reported any failed projects, counts as failure.
 */
using EnvDTE;
using EnvDTE80;

namespace RapidTest.Addin.DTEEventHandlers
{
    class BuildState
    {
        public static BuildStatus GetCompilationStatus(DTE2 dte)
        {
            if (dte.Solution.SolutionBuild.BuildState != vsBuildState.vsBuildStateDone)
                return BuildStatus.Failure;

            if (dte.Solution.SolutionBuild.LastBuildInfo != 0)
                return BuildStatus.Failure;

            return BuildStatus.Success;
        }
    }
}
