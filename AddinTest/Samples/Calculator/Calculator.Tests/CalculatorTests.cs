/*
 * Sample NUnit tests that the job tests build and run. The job tests rewrite this file's lines by
 * position, so the Add assertion must stay where it is.
 */
using NUnit.Framework;

namespace Calculator.Tests
{
    [TestFixture]
    public class CalculatorTests
    {
        [Test]
        public void Add_TwoNumbers_ReturnsSum()
        {
            Assert.AreEqual(5, new Calculator().Add(2, 3));
        }

        [Test]
        public void Subtract_TwoNumbers_ReturnsDifference()
        {
            Assert.AreEqual(1, new Calculator().Subtract(3, 2));
        }
    }
}
