/*
 * Unit test that puts one title on a new Shelf and checks that Count becomes 1.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Library.UnitTests
{
    [TestClass]
    public class ShelfTests
    {
        [TestMethod]
        public void Put_OneBook_CountIsOne()
        {
            var shelf = new Shelf();
            shelf.Put("Dune");
            Assert.AreEqual(1, shelf.Count);
        }
    }
}
