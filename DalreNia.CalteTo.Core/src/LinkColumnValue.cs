using System;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// One value a feature takes from a linked source for a column, with the level of the link
	/// it came through ("1" for the feature's own columns).
	/// </summary>
	[Serializable]
	public class LinkColumnValue
	{
		private object value;
		private string level;

		public LinkColumnValue(object value, string level)
		{
			this.value = value;
			this.level = level;
		}

		public object Value
		{
			get { return value; }
		}

		public string Level
		{
			get { return level; }
		}

		public override string ToString()
		{
			return value == null ? string.Empty : value.ToString();
		}
	}
}
