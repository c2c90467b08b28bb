/*
 * Tests for AddinState pin down its enabled flag. A new instance starts enabled, and Disable turns
 * it off. Disable and Enable are idempotent, so calling either twice leaves the same state as
 * calling it once. Each test builds its own instance, so no state is shared between tests.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin;

namespace RapidTest.AddinTests
{
    [TestClass]
    public class AddinStateTests
    {
        [TestMethod]
        public void ctor_ByDefault_StateIsEnabled()
        {
            AddinState state = new AddinState();
            bool actualState = state.Enabled;
            Assert.IsTrue(actualState);
        }

        [TestMethod]
        public void Disable_WhenCalled_ChangeStateToDisabled()
        {
            AddinState state = new AddinState();
            state.Disable();
            bool actualState = state.Enabled;
            Assert.IsFalse(actualState);
        }
        [TestMethod]
        public void Disable_WhenCalledTwice_StateIsStillDisabled()
        {
            AddinState state = new AddinState();
            state.Disable();
            state.Disable();
            bool actualState = state.Enabled;
            Assert.IsFalse(actualState);
        }

        [TestMethod]
        public void Enable_WhenCalled_ChangeStateToEnable()
        {
            AddinState state = new AddinState();
            // The instance is already enabled here, so this checks that Enable keeps the flag on
            // rather than toggling it.
            state.Enable();
            bool actualState = state.Enabled;
            Assert.IsTrue(actualState);
        }
        [TestMethod]
        public void Enable_WhenCalledTwice_StateIsStillEnabled()
        {
            AddinState state = new AddinState();
            state.Enable();
            state.Enable();
            bool actualState = state.Enabled;
            Assert.IsTrue(actualState);
        }
    }
}
