/*
 * Writes test-run progress to the Visual Studio status bar. The constructor fetches the status bar
 * once through the IDE's OLE service provider, and StartRun and EndRun then overwrite its text.
 */
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace RapidTest.Addin.IDEOutput
{
    class StatusBarHandler : IStatusBar
    {
        private IVsStatusbar _StatusBar;

        public StatusBarHandler(DTE2 dte)
        {
            var serviceProvider = new ServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte);
            _StatusBar = serviceProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
        }

        public void StartRun()
        {
            _StatusBar.SetText("Testing Started...");
        }

        public void EndRun(int numberPassing, int numberOfFailing, int numberOfSkipped)
        {
            string text;

            // The full tally appears only when something failed. For example, 5 passed, 0 failed
            // and 2 skipped shows just the 5 passed, and the skipped tests go unreported.
            if (numberOfFailing > 0)
            {
                text = string.Format("Build failed. RapidTest: {0} passed, {1} failed, {2} skipped", numberPassing, numberOfFailing, numberOfSkipped);
                _StatusBar.SetText(text);
            }
            else
            {
                text = string.Format("Build succeded. RapidTest: {0} passed", numberPassing);
                _StatusBar.SetText(text);
            }
        }
    }
}
