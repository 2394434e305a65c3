/*
 * Units that map coordinates are measured in: decimal degrees, feet or meters.
 */
using System;
using System;
using System.Drawing.Imaging;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.Geometries;
using System;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries;
using System.Security.Cryptography;
using System;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using System.Data.OleDb;
using NetTopologySuite.Geometries;
using System.Security.Permissions;

namespace DalreNia.CalteTo.Core
{
	[Serializable()]
	public enum GeographyUnit
	{
		/// <summary>
		/// Unknown is zero, so any GeographyUnit left unassigned reads as Unknown rather than as a
		/// real unit.
		/// </summary>
		Unknown = 0,
		DecimalDegree = 1,
		Feet = 2,
		Meter = 3
	}
}
