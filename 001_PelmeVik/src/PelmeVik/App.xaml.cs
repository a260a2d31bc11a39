using System.Windows;

namespace PelmeVik
{
    /// <summary>
    /// The program's start: App.xaml merges the texts, and the main window is opened here.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
