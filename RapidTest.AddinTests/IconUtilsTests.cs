/*
 * Checks that IconUtils.PrepareImage fills transparent pixels of a menu icon with the given
 * background color and leaves drawn pixels as they are.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using RapidTest.Addin.AddinGui;

namespace RapidTest.AddinTests
{
    [TestClass]
    public class IconUtilsTests
    {
        private static readonly Color VS_MENUCOLOR = Color.FromArgb(236, 233, 216);

        [TestMethod]
        public void PrepareImage_TransparentCorners_BackgroundGetsMenuColor()
        {
            // A new 32-bit ARGB bitmap starts with every pixel fully transparent, so only the
            // centre pixel is opaque.
            var icon = new Bitmap(16, 16, PixelFormat.Format32bppArgb); // fully transparent
            icon.SetPixel(8, 8, Color.Red);

            var prepared = IconUtilsAccess.Prepare(icon, VS_MENUCOLOR);

            // Compared with ToArgb because Color equality also compares names, which differ
            // between a named and a read-back color.
            Assert.AreEqual(VS_MENUCOLOR.ToArgb(), prepared.GetPixel(0, 0).ToArgb());
            Assert.AreEqual(Color.Red.ToArgb(), prepared.GetPixel(8, 8).ToArgb());
        }

        /// <summary>
        /// A nested subclass gives the test a public way to call PrepareImage from IconUtils.
        /// </summary>
        private class IconUtilsAccess : IconUtils
        {
            public static Bitmap Prepare(Image image, Color transparentColor)
            {
                return PrepareImage(image, transparentColor);
            }
        }
    }
}
