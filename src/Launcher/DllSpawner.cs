/*
 * Shows a WinForms form or a WPF window; when it closes, the WPF application shuts down if its
 * main window is hidden.
 */
using System.Windows;

namespace Launcher
{
    public class DllSpawner
    {
        public DllSpawner(System.Windows.Forms.Form form)
        {
            form.FormClosed += (sender, e) => ProgramClosed();
            form.Show();
        }

        public DllSpawner(Window window)
        {
            window.Closed += (sender, e) => ProgramClosed();
            window.Show();
        }

        void ProgramClosed()
        {
            if (!Application.Current.MainWindow.IsVisible) Application.Current.Shutdown();
        }
    }
}
