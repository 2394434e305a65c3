using System;
using System.Data;
using System.Windows;
using Microsoft.Win32;

using DalreNia.GpstrackingServer.Geteways.GatewaySdk;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for CustomDataEditor.xaml
    /// </summary>
    public partial class CustomDataEditor : Window
    {
        private MainWindow mainWindow;

        public CustomDataEditor(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
            Owner = mainWindow;

            // The types offered are the MIME texts of the SDK's MimeType; any other text typed in
            // is sent as a custom type.
            foreach (MimeType type in Enum.GetValues(typeof(MimeType)))
            {
                if (type != MimeType.Custom)
                    cmbType.Items.Add(StringValueAttribute.GetStringValue(type));
            }
            cmbType.SelectedIndex = 0;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // A value naming an existing file is sent as the file's content (see GetDeviceMessage).
            OpenFileDialog openFileDialog = new OpenFileDialog();
            if (openFileDialog.ShowDialog(this) == true)
                txtValue.Text = openFileDialog.FileName;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The ID is what the row's Delete button finds the row by.
            DataRow row = mainWindow.currentCustomData.NewRow();
            row["ID"] = Guid.NewGuid().ToString();
            row["CustomDataName"] = txtName.Text;
            row["CustomDataValue"] = txtValue.Text;
            row["CustomDataType"] = cmbType.Text;
            mainWindow.currentCustomData.Rows.Add(row);

            mainWindow.RefreshCustomData();
            Close();
        }
    }
}
