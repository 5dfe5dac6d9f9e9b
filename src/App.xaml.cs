using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows;

namespace EgMDiag
{
    public class App : Application
    {
        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [STAThread]
        public static void Main()
        {
            App application = new App();
            application.InitializeComponent();
            application.Run();
        }
    }
}
