/*
 * Holds a WMS style legend's online resource with a width and height that are set-only.
 */
namespace DalreNia.CalteTo.Core
{
	internal struct WmsStyleLegend
	{
		internal int Width
		{
			set
			{
				this.width = value;
			}
		}
		internal int Height
		{
			set
			{
				this.height = value;
			}
		}
		internal WmsOnlineResource OnLineResource;
		private int width;
		private int height;
	}
}
