/*
 * Holds WMS contact details: a primary person, an address, and three telephone and mail strings
 * that can only be set, not read, through their properties.
 */
namespace DalreNia.CalteTo.Core
{
	internal struct WmsContactInformation
	{
		internal string VoiceTelephone
		{
			set
			{
				this.voiceTelephone = value;
			}
		}
		internal string FacsimileTelephone
		{
			set
			{
				this.facsimileTelephone = value;
			}
		}
		internal string ElectronicMailAddress
		{
			set
			{
				this.electronicMailAddress = value;
			}
		}
		internal ContactPerson personPrimary;
		internal ContactAddress address;
		private string voiceTelephone;
		private string facsimileTelephone;
		private string electronicMailAddress;
	}
}
