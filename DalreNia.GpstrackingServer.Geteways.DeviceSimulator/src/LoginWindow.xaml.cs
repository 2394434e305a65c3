using System;
using System.Windows;

using DalreNia.GpstrackingServer.Geteways.DeviceSimulator.WSDeviceSimulatorManagerService;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        public LoginInfo loginInformation = new LoginInfo();

        public LoginWindow()
        {
            InitializeComponent();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WSDeviceSimulatorManager wsSimulator = new WSDeviceSimulatorManager();
                wsSimulator.Url = Helper.GetWebServiceURL();
                // The same call as MainWindow's device refresh, with the same three boxes.
                string devices = wsSimulator.GetDevicesByAPIKey(txtUserName.Text, txtPassword.Password, txtAPIKey.Text.Trim());

                // The account's devices come back as DataSet XML; any other reply is the service's
                // error text, and the sign-in stays open.
                if (!devices.StartsWith("<"))
                {
                    MessageBox.Show(devices, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                loginInformation = new LoginInfo();
                loginInformation.UserName = txtUserName.Text;
                loginInformation.Password = txtPassword.Password;
                loginInformation.APIKey = txtAPIKey.Text.Trim();
                loginInformation.DeviceList = Helper.GetDatasetFromString(devices);

                // The login window is hidden, not closed: MainWindow reads its boxes again on a
                // device refresh, and ends the process when it is closed.
                MainWindow mainWindow = new MainWindow(this);
                mainWindow.Show();
                Hide();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
