/*
 * Defines an NUnit fixture with one method tagged as a test case given argument 1.
 */
using NUnit.Framework;

namespace VariousTestsAttributes
{
    [TestFixture]
    public class TestClassWithTestCases
    {
        [TestCase(1)]
        public void SimpleTestCase()
        {
            
        }
    }
}
