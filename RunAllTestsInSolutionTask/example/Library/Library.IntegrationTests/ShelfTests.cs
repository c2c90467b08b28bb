/*
 * Holds one integration test that fails unconditionally through Assert.Fail and never touches
 * Shelf.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Library.IntegrationTests
{
    [TestClass]
    public class ShelfTests
    {
        [TestMethod]
        public void Put_CatalogueServer_BookIsListed()
        {
            Assert.Fail("The catalogue server is not reachable from here");
        }
    }
}
