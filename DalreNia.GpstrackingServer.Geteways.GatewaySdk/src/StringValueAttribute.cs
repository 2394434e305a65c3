using System;
using System.Reflection;

namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk
{
	/// <summary>
	/// Gives an enum member a text of its own, such as the MIME text of a MimeType member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class StringValueAttribute : Attribute
	{
		private string mValue;

		public StringValueAttribute(string value)
		{
			mValue = value;
		}

		public string Value { get { return mValue; } }

		/// <summary>
		/// Returns the text of the member's StringValue attribute, or null when the member has none.
		/// </summary>
		public static string GetStringValue(Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			if (field == null)
				return null;
			StringValueAttribute[] attributes = (StringValueAttribute[])field.GetCustomAttributes(typeof(StringValueAttribute), false);
			return attributes.Length > 0 ? attributes[0].Value : null;
		}
	}
}
