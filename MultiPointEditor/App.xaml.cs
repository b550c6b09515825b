using System.Windows;

namespace MultiPointEditor
{
    /// <summary>
    /// Starts the editor stand-alone: the main window creates its own marking host. It reads the command line itself,
    /// so "-ri" (internal mode) reaches it as given.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = new Common.MainWindow();
            MainWindow.Show();
        }
    }
}
