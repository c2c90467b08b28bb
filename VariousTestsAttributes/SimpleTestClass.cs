/*
 * Defines an NUnit fixture holding one parameterless test whose empty body passes when run.
 */
using NUnit.Framework;

namespace VariousTestsAttributes
{
    [TestFixture]
    public class SimpleTestClass
    {
        [Test]
        public void SimpleTest()
        {
            
        }
    }
}
