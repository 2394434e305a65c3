namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The Service section of a WMS capabilities document: title, online resource, abstract,
	/// keywords, fees, access constraints and contact information.
	/// </summary>
	internal struct WmsServiceDescription
	{
		internal string Title
		{
			set
			{
				this.title = value;
			}
		}
		internal string OnlineResource
		{
			set
			{
				this.onlineResource = value;
			}
		}
		internal string Abstract
		{
			set
			{
				this.mAbstract = value;
			}
		}
		internal string Fees
		{
			set
			{
				this.fees = value;
			}
		}
		internal string AccessConstraints
		{
			set
			{
				this.accessConstraints = value;
			}
		}
		internal string[] KeyWords
		{
			get
			{
				return this.keyWords;
			}
			set
			{
				this.keyWords = value;
			}
		}
		internal WmsContactInformation contactInformation;
		private string title;
		private string onlineResource;
		private string mAbstract;
		private string fees;
		private string accessConstraints;
		private string[] keyWords;
	}
}
