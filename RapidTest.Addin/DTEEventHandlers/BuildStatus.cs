/*
 * A two-valued build outcome in which Success is 0, so a default BuildStatus reads as Success.
 */
using EnvDTE;
using RapidTest.Addin.IDEOutput;
using RapidTest.Addin.ResultParsers;
using RapidTest.Addin.TestSelection;
using RapidTest.Addin.TestRunners;
using RapidTest.Addin.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace RapidTest.Addin.DTEEventHandlers
{
    internal enum BuildStatus { Success = 0, Failure = 1 };
}
