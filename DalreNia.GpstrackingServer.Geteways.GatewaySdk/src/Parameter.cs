namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk
{
	/// <summary>
	/// One named parameter of a device command, read from a Parameter element of a
	/// DeviceCommandMessage: the Name attribute and the element's text.
	/// </summary>
	public class Parameter
	{
		private string mName;
		private string mValue;

		public Parameter(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		public string Name { get { return mName; } set { mName = value; } }
		public string Value { get { return mValue; } set { mValue = value; } }
	}
}
