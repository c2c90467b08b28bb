/*
 * Turns a System.Drawing.Image into an OLE IPictureDisp by subclassing AxHost, whose protected
 * static converter can only be reached from a derived class.
 */
namespace RapidTest.Addin.AddinGui
{
    using System.Windows.Forms;

    internal class ImageConverter : AxHost
    {
        internal ImageConverter()
            : base("")
        {
        }

        public static stdole.IPictureDisp GetIPictureDispFromImage(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)
            AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
