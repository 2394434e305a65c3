/*
 * A window that shows the XML text given to its constructor; its close button closes it.
 */
using System.Windows;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for ViewDeviceCommandXML.xaml
    /// </summary>
    public partial class ViewDeviceCommandXML : Window
    {
        public ViewDeviceCommandXML(string xmlString)
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates txtXML from the XAML.
            txtXML.Text = xmlString;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
