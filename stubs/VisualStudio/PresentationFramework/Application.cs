// Stand-in for WPF's System.Windows.Application: no WPF application runs in the Visual Studio stand-in.
namespace System.Windows
{
    public class Application
    {
        public static Application Current
        {
            get { return null; }
        }
    }
}
