using System;
using System.Windows;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for DeviceTriggeredAlertsEditor.xaml
    /// </summary>
    public partial class DeviceTriggeredAlertsEditor : Window
    {
        private MainWindow mainWindow;

        public DeviceTriggeredAlertsEditor(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            Owner = mainWindow;
            // MainWindow keeps the alerts as one string separated by ';'; here they are one a line.
            txtAlerts.Text = mainWindow.currentAlerts.Replace(";", Environment.NewLine);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            string[] lines = txtAlerts.Text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            mainWindow.currentAlerts = string.Join(";", lines);
            mainWindow.RefreshAlerts();
            Close();
        }
    }
}
