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
		private string value;
		private string level;

		public LinkColumnValue(string value, string level)
		{
			this.value = value;
			this.level = level;
		}

		public string Value
		{
			get { return value; }
		}

		public string Level
		{
			get { return level; }
		}

		public override string ToString()
		{
			return value;
		}
	}
}
