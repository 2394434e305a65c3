using System;

namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk
{
	/// <summary>
	/// A named value sent with a DeviceMessage, with the MIME type of its content.
	/// </summary>
	public class CustomData
	{
		private string mName;
		private string mValue;
		private MimeType mMimeType = MimeType.Text;
		private string mCustomMimeType;

		/// <summary>
		/// The type text may be a MimeType member name ("Pdf") or its MIME text ("application/pdf"),
		/// in any case; any other text is kept as CustomMimeType under MimeType.Custom.
		/// </summary>
		public CustomData(string name, string value, string mimeType)
		{
			this.Name = name;
			this.Value = value;
			this.MimeType = MimeType.Custom;
			foreach (MimeType type in Enum.GetValues(typeof(MimeType)))
			{
				if (type != MimeType.Custom && (string.Equals(type.ToString(), mimeType, StringComparison.OrdinalIgnoreCase) || string.Equals(StringValueAttribute.GetStringValue(type), mimeType, StringComparison.OrdinalIgnoreCase)))
				{
					this.MimeType = type;
					break;
				}
			}
			if (this.MimeType == MimeType.Custom)
				this.CustomMimeType = mimeType;
		}

		public string Name { get { return mName; } set { mName = value; } }
		public string Value { get { return mValue; } set { mValue = value; } }
		public MimeType MimeType { get { return mMimeType; } set { mMimeType = value; } }
		public string CustomMimeType { get { return mCustomMimeType; } set { mCustomMimeType = value; } }
	}
}
