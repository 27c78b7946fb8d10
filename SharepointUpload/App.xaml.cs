/*
 * Loads the application's XAML and, at startup, shows a new MainPage as the root visual.
 */
using System.Windows;

namespace SharepointUpload
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }
    }
}
