/*
 * Simulates a GPS tracking device in a desktop window: after login it loads the account's devices,
 * a map and the pending device commands, lets the user compose a location message and posts it to
 * a gateway. Window_Loaded copies the login data, creates GatewayManager and the web-service
 * client, and only then calls LoadMap, LoadDeviceForAccount and LoadDeviceCommand, so later
 * handlers depend on that setup. Map clicks and device selection fill the coordinate boxes;
 * validateInput checks the form and GetDeviceMessage turns it, the alert list and the custom-data
 * table into a DeviceMessage. Commands fetched from the gateway are held in DeviceCommands in the
 * same order as the received-commands combo box, and the chosen response is sent back as a status
 * update for the displayed command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DalreNia.GpstrackingServer.Geteways.DeviceSimulator.WSDeviceSimulatorManagerService;
using DalreNia.GpstrackingServer.Geteways.GatewaySdk;
using DalreNia.CalteTo.Core;
using DalreNia.CalteTo.WpfDesktopEdition;
using System.Xml;
using System.Data;
using System.Windows.Input;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gateway client built in Window_Loaded from the configured gateway URL and the account's
        /// API key; used to post messages, fetch commands and update command status.
        /// </summary>
        private GatewayManager GatewayManager;
        /// <summary>
        /// Web-service client used by cmbDevice_SelectionChanged to fetch a device's last location;
        /// its Url is set in Window_Loaded.
        /// </summary>
        private WSDeviceSimulatorManager deviceSimulatorManager;
        /// <summary>
        /// Replaced in Window_Loaded by the login window's data; this initial instance only serves
        /// until then.
        /// </summary>
        public LoginInfo loginInfo = new LoginInfo();
        /// <summary>
        /// Custom data rows with columns ID, CustomDataName, CustomDataValue and CustomDataType,
        /// created in the constructor; public so the editor windows given this window can reach it,
        /// and read by GetDeviceMessage.
        /// </summary>
        public DataTable currentCustomData;
        /// <summary>
        /// Semicolon-separated alert texts; RefreshAlerts splits it into lbAlerts, and
        /// GetDeviceMessage adds alerts only when this is not empty.
        /// </summary>
        public string currentAlerts = "";
        /// <summary>
        /// Commands from the last LoadDeviceCommand call; entry i matches item i of
        /// cmbReceivedCommands, which the selection and display code rely on when indexing.
        /// </summary>
        private Collection<DeviceCommand> DeviceCommands;
        private LoginWindow loginWindow;

        /// <summary>
        /// Keeps the login window so Window_Loaded and btnRefreshDevices_Click can read from it
        /// later, and sets up the custom data table's four columns.
        /// </summary>
        public MainWindow(LoginWindow loginWindow)
        {
            InitializeComponent();
            this.loginWindow = loginWindow;
            currentCustomData = new DataTable();
            currentCustomData.Columns.Add("ID");
            currentCustomData.Columns.Add("CustomDataName");
            currentCustomData.Columns.Add("CustomDataValue");
            currentCustomData.Columns.Add("CustomDataType");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Login data is read at load time, so it reflects the login window's state when this
            // window is shown.
            loginInfo = loginWindow.loginInformation;

            // The user name is appended to the title only when it is not blank; Trim needs
            // UserName to be non-null.
            if (loginInfo.UserName.Trim() != string.Empty)
                Title = Title + " - " + loginInfo.UserName;

            txtAPIKey.Content = loginInfo.APIKey;  

            Uri gatewayUrl = new Uri(Helper.GetGatewayURL());
            // The API key comes from the label set just above, so the label and the gateway client
            // always agree.
            GatewayManager = new GatewayManager(gatewayUrl, txtAPIKey.Content.ToString());
            deviceSimulatorManager = new WSDeviceSimulatorManager();
            deviceSimulatorManager.Url = Helper.GetWebServiceURL();
            lblAccountName.Content = loginInfo.UserName;


            // Order matters: LoadMap creates the "MarkerOverlay" that the device selection handler
            // looks up, LoadDeviceForAccount selects the first device and so fires that handler,
            // and LoadDeviceCommand needs GatewayManager.
            LoadMap();
            LoadDeviceForAccount(loginInfo.DeviceList);
            LoadDeviceCommand();
        }

        /// <summary>
        /// Places one "CurrentClickPoint" marker at the clicked point, copies Y as latitude and X
        /// as longitude with four decimals (e.g. X -97.12346 becomes "-97.1235"), stamps the GPS
        /// time with the current UTC time and enables the message buttons. Any error is swallowed.
        /// </summary>
        private void wpfMap1_MapClick(object sender, MapClickWpfMapEventArgs e)
        {
            try
            {
                SimpleMarkerOverlay overlay = (SimpleMarkerOverlay)wpfMap1.Overlays["MarkerOverlay"];
                // Removing the earlier click marker first keeps only one click marker on the map.
                if (overlay.Markers.Contains("CurrentClickPoint"))
                    overlay.Markers.Remove("CurrentClickPoint");

                Marker marker = new Marker(e.WorldLocation);
                marker.ImageSource = new BitmapImage(new Uri("/Images/Map Location Blip.png", UriKind.RelativeOrAbsolute));
                marker.Width = 20;
                marker.Height = 20;
                overlay.Markers.Add("CurrentClickPoint", marker);

                txtLatitude.Text = e.WorldLocation.Y.ToString("0.0000");
                txtLongitude.Text = e.WorldLocation.X.ToString("0.0000");
                // The time is written in the current culture's format, the same format
                // DateTime.Parse expects in validateInput and GetDeviceMessage.
                txtGPSDatetime.Text = DateTime.UtcNow.ToString();

                btnViewXMLMessage.IsEnabled = true;
                btnGenerateMessage.IsEnabled = true;
                wpfMap1.Refresh();
            }
            catch { }
        }


        /// <summary>
        /// Removes the custom data row whose ID matches the clicked button's Tag, compared as
        /// strings, then rebinds the list.
        /// </summary>
        private void btnDeleteCustomData_Click(object sender, RoutedEventArgs e)
        {
            Button btnDelete = (Button)sender;
            for (int i = 0; i < currentCustomData.Rows.Count; i++)
            {
                if (btnDelete.Tag.ToString() == currentCustomData.Rows[i]["ID"].ToString())
                {
                    currentCustomData.Rows.RemoveAt(i);
                }
            }

            RefreshCustomData();
        }

        /// <summary>
        /// Opens the editor modally with this window, whose public currentCustomData and
        /// RefreshCustomData it can reach.
        /// </summary>
        private void btnCustomDataAdd_Click(object sender, RoutedEventArgs e)
        {
            CustomDataEditor customDataEditor = new CustomDataEditor(this);
            customDataEditor.ShowDialog();
        }

        /// <summary>
        /// Reloads the device list using the credentials currently typed in the login window rather
        /// than loginInfo; the XML reply is read into a DataSet and passed to LoadDeviceForAccount,
        /// which selects the first device again.
        /// </summary>
        private void btnRefreshDevices_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WSDeviceSimulatorManager wsSimulator = new WSDeviceSimulatorManager();
                wsSimulator.Url = Helper.GetWebServiceURL();
                string addresses = wsSimulator.GetDevicesByAPIKey(loginWindow.txtUserName.Text, loginWindow.txtPassword.Password, loginWindow.txtAPIKey.Text.Trim());

                System.Data.DataSet ds = new System.Data.DataSet();
                XmlTextReader reader = new XmlTextReader(new StringReader(addresses));
                ds.ReadXml(reader);
                LoadDeviceForAccount(ds);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the alerts editor modally with this window, whose public currentAlerts and
        /// RefreshAlerts it can reach.
        /// </summary>
        private void btnDeviceTriggeredAlerts_Click(object sender, RoutedEventArgs e)
        {
            DeviceTriggeredAlertsEditor deviceTriggeredAlertsEditor = new DeviceTriggeredAlertsEditor(this);
            deviceTriggeredAlertsEditor.ShowDialog();
        }

        /// <summary>
        /// Posts only when validateInput passes; the result's Code decides between the success
        /// notice and its ErrorMessage, and any exception while building or posting ends in the
        /// catch below.
        /// </summary>
        private void btnGenerateMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    DeviceMessage deviceMessage = GetDeviceMessage();
                    PostResult PR = GatewayManager.PostDeviceMessage(deviceMessage);

                    if (PR.Code == ResultCode.Success)
                    {
                        MessageBox.Show("The message has been posted to the gateway.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        MessageBox.Show(PR.ErrorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Restores default field values, disables the message buttons until the next map click,
        /// rebuilds the map and clears custom data and alerts.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            cmbSpeedUnit.SelectedIndex = 0;
            txtAltitude.Text = "0";
            txtHeading.Text = "0";
            txtLatitude.Text ="0.0000";
            txtLongitude.Text = "0.0000";
            txtSpeed.Text = "15";

            btnViewXMLMessage.IsEnabled = false;
            btnGenerateMessage.IsEnabled = false;

            // LoadMap clears all overlays, so the click and last-location markers disappear as
            // well.
            LoadMap();
            currentCustomData.Clear();
            RefreshCustomData();
            // With an empty string RefreshAlerts adds one empty item, because splitting "" yields
            // a single empty part; GetDeviceMessage skips empty items.
            currentAlerts = "";
            RefreshAlerts();
        }

        /// <summary>
        /// Shows the raw XML of the selected command, which LoadDeviceCommand stored in the item's
        /// Tag.
        /// </summary>
        private void btnViewXML_Click(object sender, RoutedEventArgs e)
        {
            if (cmbReceivedCommands.SelectedIndex != -1)
            {
                ViewDeviceCommandXML viewDeviceCommandXML = new ViewDeviceCommandXML(((ComboBoxItem)(cmbReceivedCommands.SelectedItem)).Tag.ToString());
                viewDeviceCommandXML.ShowDialog();
            }
        }

        /// <summary>
        /// The four detail labels are cleared first so they stay blank when nothing is selected;
        /// otherwise they are filled from DeviceCommands at the selected index.
        /// </summary>
        private void cmbReceivedCommands_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                lblTo_T.Content = "";
                lblCommand_T.Content = "";
                lblValue_T.Content = "";
                lblDeviceCommandMessageID_T.Content = "";

                if (cmbReceivedCommands.SelectedIndex != -1)
                {
                    lblTo_T.Content = DeviceCommands[cmbReceivedCommands.SelectedIndex].DeviceId;
                    lblCommand_T.Content = DeviceCommands[cmbReceivedCommands.SelectedIndex].Command;
                    lblValue_T.Content = GetParameterString(DeviceCommands[cmbReceivedCommands.SelectedIndex]);
                    // This label's text is later parsed back into a Guid by btnSendResponse_Click.
                    lblDeviceCommandMessageID_T.Content = DeviceCommands[cmbReceivedCommands.SelectedIndex].Id.ToString();

                    DisplayCurrentDeviceMessage();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Joins parameters as "Name:Value" lines; e.g. (Rate,10) and (Mode,A) build
        /// "Rate:10\nMode:A\n", and Trim drops the final newline to give "Rate:10\nMode:A". No
        /// parameters give "".
        /// </summary>
        private string GetParameterString(DeviceCommand deviceCommandMessage)
        {
            string parameterString = "";
            for (int i = 0; i < deviceCommandMessage.Parameters.Count; i++)
            {
                parameterString += deviceCommandMessage.Parameters[i].Name + ":" + deviceCommandMessage.Parameters[i].Value + "\n";
            }

            return parameterString.Trim(new char[] { '\n' });
        }

        private void btnRefreshDeviceCommand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadDeviceCommand();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Sends the selected response text as the status of the displayed command, identified by
        /// the Guid in the message ID label, then reloads the commands, which reselects the first
        /// one, and updates the buttons.
        /// </summary>
        private void btnSendResponse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cmbResponse.SelectedIndex != -1)
                {
                    // This inner catch shows the full exception text and still lets
                    // LoadDeviceCommand run afterwards.
                    try
                    {

                        PostResult result;
                        string messageID = lblDeviceCommandMessageID_T.Content.ToString();
                        string message = cmbResponse.Text.ToString();

                        // new Guid throws FormatException on an empty or malformed label, which
                        // the inner catch reports.
                        result = GatewayManager.UpdateDeviceCommandStatus(new Guid(messageID), message);


                        if (result.Code == ResultCode.Success)
                        {
                            MessageBox.Show("The status has been updated.", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show(result.ErrorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error:" + ex.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    LoadDeviceCommand();
                }
                SetButtonEnable();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Previews the XML that Helper builds from the current form without posting it;
        /// validateInput is not run, so bad input shows up as a parse error message.
        /// </summary>
        private void btnViewXMLMessage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DeviceMessage deviceMessage = this.GetDeviceMessage();
                string xmlString = Helper.BuildLocationMessageXmlString(deviceMessage);
                ViewDeviceCommandXML viewDeviceMessageXML = new ViewDeviceCommandXML(xmlString);
                viewDeviceMessageXML.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Ends the whole process with exit code 0 when this window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// On a device selection, replaces the "LastLocation" marker with the device's last known
        /// location fetched by IMEI (the item Tag), copies it into the coordinate boxes and zooms
        /// the map around it.
        /// </summary>
        private void cmbDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (cmbDevice.SelectedIndex > -1)
                {
                    SimpleMarkerOverlay overlay = (SimpleMarkerOverlay)wpfMap1.Overlays["MarkerOverlay"];
                    if (overlay.Markers.Contains("LastLocation"))
                        overlay.Markers.Remove("LastLocation");

                    ComboBoxItem selectedItem = cmbDevice.SelectedItem as ComboBoxItem;
                    string jsonString = deviceSimulatorManager.GetCurrentLocationByDevice(loginInfo.UserName, loginInfo.Password, selectedItem.Tag.ToString());
                    // Only the first row of the first table is used, with Xpoint as longitude (X)
                    // and Ypoint as latitude (Y); an empty result leaves the map and boxes
                    // unchanged.
                    System.Data.DataSet dataSet = Helper.GetDatasetFromString(jsonString);

                    if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                    {
                        PointShape pointShape = new PointShape(double.Parse(dataSet.Tables[0].Rows[0]["Xpoint"].ToString()), double.Parse(dataSet.Tables[0].Rows[0]["Ypoint"].ToString()));

                        Marker marker = new Marker(pointShape);
                        // Unlike the map click, these values are written unrounded.
                        txtLatitude.Text = pointShape.Y.ToString();
                        txtLongitude.Text = pointShape.X.ToString();

                        marker.ImageSource = new BitmapImage(new Uri("/Images/blue_pin.png", UriKind.RelativeOrAbsolute));
                        marker.Width = 20;
                        marker.Height = 30;
                        overlay.Markers.Add("LastLocation", marker);


                        // Buffering the point by 2 km and taking the bounding box gives an extent
                        // about 4 km across centred on the device.
                        RectangleShape rectangleShape = ((BaseShape)pointShape.Buffer(2.0, GeographyUnit.DecimalDegree, DistanceUnit.Kilometer)).GetBoundingBox();
                        wpfMap1.CurrentExtent = new RectangleShape(rectangleShape.UpperLeftPoint, rectangleShape.LowerRightPoint);
                    }
                }
                wpfMap1.Refresh();


                // The tooltip mirrors the selected item's display text.
                ComboBoxItem comboBoxItem = (sender as ComboBox).SelectedItem as ComboBoxItem;
                if (comboBoxItem != null)
                    cmbDevice.ToolTip = comboBoxItem.Content;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a help page with the system's default handler.
        /// </summary>
        private void lblSupportForums_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://vendor.example/forums/CalteTo/tabid/143/aff/46/Default.aspx");
        }

        private void lblDeveloperCenter_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server");
        }

        /// <summary>
        /// Resets the map to decimal degrees and a fixed starting extent, with a base WMS overlay
        /// and an empty marker overlay under the key "MarkerOverlay", which the click, device and
        /// reset code look up.
        /// </summary>
        private void LoadMap()
        {
            wpfMap1.MapUnit = GeographyUnit.DecimalDegree;

            wpfMap1.CurrentExtent = new RectangleShape(-131.22, 55.05, -54.03, 16.91);
            WorldMapKitWmsWpfOverlay wmsOverlay = new WorldMapKitWmsWpfOverlay();
            SimpleMarkerOverlay simpleMakerOverlay = new SimpleMarkerOverlay();
            // Clearing first means repeated calls, such as from btnReset_Click, start from an
            // empty overlay collection.
            wpfMap1.Overlays.Clear();
            wpfMap1.Overlays.Add(wmsOverlay);
            wpfMap1.Overlays.Add("MarkerOverlay", simpleMakerOverlay);

            //Refresh map
            wpfMap1.Refresh();
        }

        /// <summary>
        /// Rebinds lbDeviceCustomData to the table; public so the editor windows can call it after
        /// changing rows.
        /// </summary>
        public void RefreshCustomData()
        {
            lbDeviceCustomData.DataContext = currentCustomData;
        }

        /// <summary>
        /// Rebuilds lbAlerts with one item per ';'-separated part; e.g. "Low battery;Panic" gives
        /// two items, while a trailing ';' adds an empty item.
        /// </summary>
        public void RefreshAlerts()
        {
            string[] strAlerts = this.currentAlerts.Split(';');
            lbAlerts.Items.Clear();
            for (int i = 0; i < strAlerts.Length; i++)
            {
                this.lbAlerts.Items.Add(strAlerts[i]);
            }
        }

        /// <summary>
        /// Fills cmbDevice from the first table, showing each row as "Carrier - Device - IMEI" with
        /// the IMEI in Tag, then selects the first item, which fires cmbDevice_SelectionChanged.
        /// </summary>
        private void LoadDeviceForAccount(System.Data.DataSet dataSet)
        {
            cmbDevice.Items.Clear();

            if (dataSet.Tables.Count > 0)
            {
                foreach (System.Data.DataRow row in dataSet.Tables[0].Rows)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    string strCarrierName = "";
                    // A missing database value comes back as DBNull rather than null, so this
                    // check passes and ToString yields an empty carrier name.
                    if (row["CarrierName"] != null)
                        strCarrierName = row["CarrierName"].ToString();

                    string strTempDisplay = strCarrierName + " - " + row["DeviceName"].ToString() + " - " + row["IMEI"].ToString();
                    string strTagValue = row["IMEI"].ToString();

                    item.Content = strTempDisplay;
                    item.Tag = strTagValue;
                    cmbDevice.Items.Add(item);
                }
            }

            if (cmbDevice.Items.Count > 0)
            {
                cmbDevice.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Fetches commands from the gateway into DeviceCommands and mirrors them into the combo
        /// box in the same order, keeping each command's XML in the item Tag.
        /// </summary>
        private void LoadDeviceCommand()
        {
            cmbReceivedCommands.Items.Clear();
            this.DeviceCommands = this.GatewayManager.GetDeviceCommands();
            foreach (DeviceCommand devicecommand in this.DeviceCommands)
            {
                ComboBoxItem item = new ComboBoxItem();

                item.Content = devicecommand.Command;
                item.Tag = devicecommand.XmlString.ToString();
                cmbReceivedCommands.Items.Add(item);
            }

            if (cmbReceivedCommands.Items.Count == 0)
            {
                lblTotalMessageCount.Content = "";
                tbCurrentCommand.Text = "";

            }
            else
            {
                // Selecting the first command also fills the detail labels through
                // cmbReceivedCommands_SelectionChanged.
                cmbReceivedCommands.SelectedIndex = 0;
                DisplayCurrentDeviceMessage();
            }
            SetButtonEnable();
        }

        /// <summary>
        /// View XML needs a selected command; Send Response needs both a selected command and a
        /// selected response.
        /// </summary>
        private void SetButtonEnable()
        {
            btnViewXML.IsEnabled = !(cmbReceivedCommands.SelectedIndex == -1);
            btnSendResponse.IsEnabled = (cmbReceivedCommands.SelectedIndex != -1) && !(cmbResponse.SelectedIndex == -1);
        }

        /// <summary>
        /// Shows the position as "n of total", e.g. index 1 of 3 items gives "2 of 3", and the
        /// command followed by its parameter lines; it needs a selection, since index -1 would
        /// throw.
        /// </summary>
        private void DisplayCurrentDeviceMessage()
        {
            lblTotalMessageCount.Content = (cmbReceivedCommands.SelectedIndex + 1).ToString() + " of " + cmbReceivedCommands.Items.Count.ToString();
            tbCurrentCommand.Text = DeviceCommands[cmbReceivedCommands.SelectedIndex].Command + "\n" + GetParameterString(DeviceCommands[cmbReceivedCommands.SelectedIndex]);
        }

        /// <summary>
        /// Builds a DeviceMessage from the form: IMEI from the selected device's Tag, time,
        /// coordinates as decimals, altitude, heading, a fixed accuracy of 1 m, idle flag, fixed
        /// debug text, speed in km/h, alerts and custom data. Unparsable text or no selected device
        /// throws to the caller.
        /// </summary>
        private DeviceMessage GetDeviceMessage()
        {
            DeviceMessage deviceMessage = new DeviceMessage();
            ComboBoxItem comboBoxItemDevice = cmbDevice.SelectedItem as ComboBoxItem;
            deviceMessage.DeviceId = comboBoxItemDevice.Tag.ToString();
            deviceMessage.UtcDateTime = DateTime.Parse(txtGPSDatetime.Text.Trim());
            deviceMessage.Longitude = Decimal.Parse(txtLongitude.Text);
            deviceMessage.Latitude = Decimal.Parse(txtLatitude.Text);
            deviceMessage.AltitudeInMeters = int.Parse(txtAltitude.Text.Trim());
            deviceMessage.GpsAccuracyInMeters = 1;
            deviceMessage.Heading = int.Parse(txtHeading.Text.ToString());

            // IsChecked is a nullable bool; null counts as not idle.
            if (chkIdle.IsChecked != null)
            {
                deviceMessage.Idle = chkIdle.IsChecked.Value;
            }
            else
            {
                deviceMessage.Idle = false;
            }


            deviceMessage.RawDebugMessage = "This is the raw message";
            // Speed becomes km/h: miles per hour times 1.609344, knots times 1.852, any other unit
            // unchanged, then floored; e.g. 15 mph gives 24.14016 and then 24.
            double speedTemp = double.Parse(this.txtSpeed.Text);
            if (cmbSpeedUnit.Text == "Miles per hour")
            {
                speedTemp = speedTemp * 1.609344;
            }


            if (cmbSpeedUnit.Text == "Knots per hour")
            {
                speedTemp = speedTemp * 1.852;
            }

            deviceMessage.SpeedInKph = int.Parse(Math.Floor(speedTemp).ToString());

            // Alerts are read from the lbAlerts items rather than re-split from currentAlerts, and
            // empty items are skipped.
            if (currentAlerts != "")
            {
                for (int i = 0; i < lbAlerts.Items.Count; i++)
                {
                    if ((string)lbAlerts.Items[i] != "")
                    {
                        deviceMessage.Alerts.Add((string)lbAlerts.Items[i]);
                    }
                }
            }

            for (int i = 0; i < currentCustomData.Rows.Count; i++)
            {
                CustomData cd;
                string existingFileName = currentCustomData.Rows[i]["CustomDataValue"].ToString();
                // If the value names an existing file, the value is passed through
                // Helper.Serialize before sending; otherwise the text is sent as it is.
                if (File.Exists(existingFileName))
                {
                    cd = new CustomData(currentCustomData.Rows[i]["CustomDataName"].ToString(), Helper.Serialize(currentCustomData.Rows[i]["CustomDataValue"].ToString()), currentCustomData.Rows[i]["CustomDataType"].ToString());
                }
                else
                {
                    cd = new CustomData(currentCustomData.Rows[i]["CustomDataName"].ToString(), currentCustomData.Rows[i]["CustomDataValue"].ToString(), currentCustomData.Rows[i]["CustomDataType"].ToString());
                }

                deviceMessage.CustomData.Add(cd);
            }
            return deviceMessage;
        }

        /// <summary>
        /// Checks latitude, longitude, altitude, heading and GPS time in that order; the first
        /// failure shows a message, focuses and selects that field and returns false. Speed is not
        /// checked here.
        /// </summary>
        private bool validateInput()
        {
            try
            {
                double.Parse(txtLatitude.Text.Trim());
            }
            catch
            {
                MessageBox.Show("The type of latitude must be double.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtLatitude.Focus();
                txtLatitude.SelectAll();
                return false;
            }

            try
            {
                double.Parse(txtLongitude.Text.Trim());
            }
            catch
            {
                MessageBox.Show("The type of longitude must be double.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtLongitude.Focus();
                txtLongitude.SelectAll();
                return false;
            }
            try
            {
                int.Parse(txtAltitude.Text.Trim());
            }
            catch
            {
                MessageBox.Show("The type of altitude must be integer.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtAltitude.Focus();
                txtAltitude.SelectAll();
                return false;
            }

            try
            {
                int.Parse(txtHeading.Text.Trim());
            }
            catch
            {
                MessageBox.Show("The type of heading must be integer.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtHeading.Focus();
                txtHeading.SelectAll();
                return false;
            }

            try
            {
                DateTime.Parse(txtGPSDatetime.Text.Trim());
            }
            catch
            {
                MessageBox.Show("The format of GPS Datetime is not correct.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtGPSDatetime.Focus();
                txtGPSDatetime.SelectAll();
                return false;
            }
            return true;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the tab control 220 pixels shorter than the window as it resizes.
            tabMain.Height = e.NewSize.Height - 220;
        }

        /// <summary>
        /// Opens the alerts help page with the system's default handler.
        /// </summary>
        private void lblVideoAlerts_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server_Device_Simulator:_Device_Triggered_Alerts");
        }

        private void lblVideoCustomData_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server_Device_Simulator:_Custom_Data");
        }

        private void lblVideoConfigure_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server_Device_Simulator:_Configuring_Message_Parameters");
        }

        private void lblVideoSendMessage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server_Device_Simulator:_Device_Commands");
        }

        private void lblHowDoI_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://wiki.vendor.example/wiki/CalteTo_GPS_Tracking_Server_Device_Simulator_Videos");
        }

        /// <summary>
        /// Re-evaluates whether Send Response can be enabled whenever the response choice changes.
        /// </summary>
        private void cmbResponse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetButtonEnable();
        }


    }
}
