namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A Style of a layer in a WMS capabilities document: its name (what a GetMap request's STYLES
	/// names), title, abstract, legend and style sheet.
	/// </summary>
	internal struct WmsLayerStyle
	{
		internal string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		internal string Title
		{
			set
			{
				this.title = value;
			}
		}
		internal string Abstract
		{
			set
			{
				this.mAbstract = value;
			}
		}
		internal WmsStyleLegend lengendUrl;
		internal WmsOnlineResource styleSheetUrl;
		private string name;
		private string title;
		private string mAbstract;
	}
}
