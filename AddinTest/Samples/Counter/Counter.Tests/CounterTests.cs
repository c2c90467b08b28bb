/*
 * MSTest tests of the Counter sample. The MSTest path test rewrites the Increment assertion by
 * line position, so the layout must stay as it is. Each test builds its own Counter.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Counter.Tests
{
    [TestClass]
    public class CounterTests
    {
        [TestMethod]
        public void Increment_Once_CountIsOne()
        {
            var counter = new Counter();
            counter.Increment();
            Assert.AreEqual(1, counter.Count);
        }

        [TestMethod]
        public void Reset_AfterIncrement_CountIsZero()
        {
            var counter = new Counter();
            counter.Increment();
            counter.Reset();
            Assert.AreEqual(0, counter.Count);
        }
    }
}
