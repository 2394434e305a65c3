using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml.Linq;

namespace DalreNia.CalteTo.Core
{
	internal partial class GeoJsonSerializer
	{
		/// <summary>
		/// Reads the object from the JSON in its XML form. The XML goes back to JSON text first,
		/// so that a "__type" hint added by the strategy becomes the hint the data-contract reader
		/// looks for, and the GeoJSON classes are the known types.
		/// </summary>
		public T XmlToObject<T>(XElement element)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T), GeoJsonHelper.KnownTypeStrings.Values);
			using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(XmlToJson(element))))
			{
				return (T)serializer.ReadObject(stream);
			}
		}
	}
}
