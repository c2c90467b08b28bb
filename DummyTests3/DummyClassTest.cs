using NUnit.Framework;

namespace DummyTests3
{
    /// <summary>
    /// NUnit counts a test that throws nothing as passed.
    /// </summary>
    [TestFixture]
    public class TestClass1
    {
        [Test]
        public void Test1()
        {
            //Do nothing and pass
        }

        [Test]
        public void Test2()
        {
            //Do nothing and pass
        }
    }
}
