using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// A GeoJSON MultiLineString: one list of [x, y] positions per line.
	/// </summary>
	[DataContract]
	[Obfuscation]
	internal class GeoJsonMultiLineStringShape : GeoJsonObject
	{
		public GeoJsonMultiLineStringShape(MultilineShape multiline)
		{
			ObjectType = GeoJsonObjectType.MultiLineString;
			Lines = new Collection<Collection<double[]>>();
			foreach (LineShape line in multiline.Lines)
			{
				Lines.Add(GeoJsonHelper.ToPositions(line.Vertices));
			}
		}

		[DataMember(Name = "coordinates")]
		public Collection<Collection<double[]>> Lines { get; set; }
	}
}
