using System.Windows;

namespace EgMDiag
{
    /// <summary>
    /// メインウインドウ
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Creating the window starts the service.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            EdgeService.GetInstance().Startup(this);
        }
    }
}
