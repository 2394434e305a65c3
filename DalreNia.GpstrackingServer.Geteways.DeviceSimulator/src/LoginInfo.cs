using System.Data;

namespace DalreNia.GpstrackingServer.Geteways.DeviceSimulator
{
    /// <summary>
    /// The account signed in through LoginWindow: its credentials and its devices (a DataSet whose
    /// first table has a CarrierName, DeviceName and IMEI row per device). The strings start empty,
    /// never null.
    /// </summary>
    public class LoginInfo
    {
        private string mUserName = "";
        private string mPassword = "";
        private string mAPIKey = "";
        private DataSet mDeviceList = new DataSet();

        public string UserName { get { return mUserName; } set { mUserName = value; } }
        public string Password { get { return mPassword; } set { mPassword = value; } }
        public string APIKey { get { return mAPIKey; } set { mAPIKey = value; } }
        public DataSet DeviceList { get { return mDeviceList; } set { mDeviceList = value; } }
    }
}
