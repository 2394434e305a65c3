using System.Windows;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The simulator starts at the sign-in; LoginWindow opens MainWindow once the account is
            // known.
            LoginWindow loginWindow = new LoginWindow();
            loginWindow.Show();
        }
    }
}
