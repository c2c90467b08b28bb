/*
 * Binds NBehave scenario text to steps that drive a Visual Studio instance through
 * BasicOperations, which keeps all shared state: the base path, the running IDE and the files to
 * revert. Each attribute string is matched against scenario lines, and every $word is captured as
 * a string argument. Numeric arguments are parsed with int.Parse, so non-numeric text fails the
 * step with a FormatException. A scenario runs Beforescenario, then Given and When steps, which
 * must open the IDE before touching a solution, then Then checks, and finally AfterScenario.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using NBehave.Narrator.Framework;

namespace RapidTest.AcceptanceTests
{
    [ActionSteps]
    public class Actions
    {

        [BeforeScenario]
        public void Beforescenario()
        {
            // Going to Beginning of test
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            // CodeBase is a file URI rather than a plain path, so Uri.LocalPath turns the
            // directory into a local path before basePath is set two folders above it. Every
            // relative file, project and solution name in later steps is combined with basePath.
            path = new Uri(path).LocalPath;
            BasicOperations.basePath = Path.Combine(path, @"..\..");
            Console.WriteLine("Before Scenario - Deleting Old Files");
            // Cleaning old settings
            BasicOperations.CleanPreviousData();
        }

        [AfterScenario]
        public void AfterScenario()
        {
            // CloseIDE runs before the revert. If no IDE was opened it only logs an error, and the
            // recorded files are still reverted and the copied files deleted.
            BasicOperations.CloseIDE();
            BasicOperations.RevertAllChangedFiles();
        }

        /// <summary>
        /// Opens a new IDE, loads the solution and builds it synchronously, so a following Then
        /// step can read the finished build output.
        /// </summary>
        [Given("A compiled solution $solutionName")]
        public void ACompiledSolution(string solutionName)
        {
            Console.WriteLine("A Compiled solution " + solutionName);
            BasicOperations.OpenIDE();
            BasicOperations.OpenSolution(solutionName);
            BasicOperations.IssueCompileCommand();
        }

        [Given("An open solution $solutionName")]
        public void RunIDEAndOpenSolution(string solutionName)
        {
            BasicOperations.OpenIDE();
            BasicOperations.OpenSolution(solutionName);
        }

        [When("Changing file $fileName at Line $lineNumber")]
        public void TouchTest(string fileName, string lineNumber)
        {
            // Edits are made through the IDE, so an earlier step must already have opened it and
            // the solution.
            BasicOperations.TouchMethod(fileName, int.Parse(lineNumber));
        }

        [When("Opening Studio")]
        public void OpenStudio()
        {
            BasicOperations.OpenIDE();
        }

        [When("Opening solution $solutionName")]
        public void OpenSolution(string solutionName)
        {
            BasicOperations.OpenSolution(solutionName);
        }


        [When("Compiling")]
        public void IssueCompileCommand()
        {
            BasicOperations.IssueCompileCommand();
        }
        
        [When("Closing Solution")]
        public void CloseSolution()
        {
            BasicOperations.CloseSolution();
        }

        [When("Adding a new Test to file $fileName at Line $lineNum")]
        public void AddNewTest(string fileName, string lineNum)
        {
            BasicOperations.AddNewTest(fileName, int.Parse(lineNum));
        }

        [When("Remove Test from $fileName starting at line $startLine ending in line $endingLine")]
        public void RemoveTest(string fileName, string startLine, string endingLine)
        {
            BasicOperations.RemoveCode(fileName, int.Parse(startLine), int.Parse(endingLine));
        }

        [When("Add file $fileName")]
        public void AddNewFile(string fileName)
        {
            BasicOperations.AddNewFile(fileName);
        }


        [When("Remove file $fileName from $projectName")]
        public void ExcludeFileFromProject(string fileName, string projectName)
        {
            BasicOperations.ExcludeFile(fileName, projectName);
        }

        [When("Add project $fileName")]
        public void AddNewProject(string fileName)
        {
            BasicOperations.AddNewProject(fileName);
        }

        [When("Remove project $projectName")]
        public void RemoveProject(string projectName)
        {
            BasicOperations.RemoveProject(projectName);
        }


        [When("Closing Studio")]
        public void CloseIDE()
        {
            BasicOperations.CloseIDE();
        }

        [When("Disabling Addin")]
        public void DisableAddin()
        {
            BasicOperations.DisableAddin();
        }

        [When("Enabling Addin")]
        public void EnableAddin()
        {
            BasicOperations.EnableAddin();
        }

        [When("Reseting")]
        public void Reset()
        {
            BasicOperations.ResetAddin();
        }

        [Then("$testNumber Tests Are Run")]
        public void XTestsAreRun(string testNumber)
        {
            // Any failure, including the assertion, prints the captured build output and rethrows
            // with the original stack. A failed build makes the actual count -1.
            try
            {
                Console.WriteLine("Verifying number of Tests");
                int actualNumberOfTests = BasicOperations.GetNumberOfExecutedTests();
                Assert.AreEqual(int.Parse(testNumber), actualNumberOfTests);
            }
            catch 
            {

                Console.WriteLine(BasicOperations._Output);
                throw;
            }
        }

    }
}
