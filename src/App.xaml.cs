/*
 * Starts the WPF app from its own Main: it builds App, sets MainWindow.xaml as the startup window,
 * then runs it.
 */
using System;
using System.Windows;

namespace EgMDiag
{
    public class App : Application
    {
        public void InitializeComponent()
        {
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }

        [STAThread]
        public static void Main()
        {
            App application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
