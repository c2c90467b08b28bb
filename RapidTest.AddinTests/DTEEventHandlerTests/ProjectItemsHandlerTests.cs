/*
 * Declares an isolated test class that holds fake Visual Studio automation and project-item event
 * objects as fields, and has no test methods yet.
 */
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.EventHandlers;
using RapidTest.Addin.VisualStudioGui;
using TypeMock.ArrangeActAssert;

namespace RapidTest.AddinTests.DTEEventHandlerTests
{
    [TestClass]
    [Isolated]
    public class ProjectItemsHandlerTests
    {
        #region Setup fakes
        private DTE2 _FakeDTE2;
        private ProjectItemsEvents _FakeProjectItemsEvents;
        #endregion
    }
}
