using System;
using System.Collections.Generic;
using System.Linq;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// The checks of the shape file feature source and layer.
	/// </summary>
	internal static partial class Validators
	{
		/// <summary>
		/// A shape file is made of one of the shape types; Null is no shape type to make one of.
		/// </summary>
		internal static void CheckShapeFileTypeIsValid(ShapeFileType shapeFileType, string parameterName)
		{
			if (shapeFileType == ShapeFileType.Null || !Enum.IsDefined(typeof(ShapeFileType), shapeFileType))
			{
				throw new ArgumentOutOfRangeException(parameterName, ExceptionDescription.EnumerationOutOfRange);
			}
		}

		/// <summary>
		/// Every shape type but Null and Multipatch can be checked record by record.
		/// </summary>
		internal static void CheckShapeFileTypeIsSupported(ShapeFileType shapeFileType)
		{
			if (shapeFileType == ShapeFileType.Null || shapeFileType == ShapeFileType.Multipatch || !Enum.IsDefined(typeof(ShapeFileType), shapeFileType))
			{
				throw new NotSupportedException(ExceptionDescription.NotSupported);
			}
		}

		/// <summary>
		/// Records can be written for every shape type but Null and Multipatch.
		/// </summary>
		internal static void CheckShapeFileIsEditable(ShapeFileType shapeFileType)
		{
			if (shapeFileType == ShapeFileType.Null || shapeFileType == ShapeFileType.Multipatch || !Enum.IsDefined(typeof(ShapeFileType), shapeFileType))
			{
				throw new NotSupportedException(ExceptionDescription.UnsupportedEditingShapeType);
			}
		}

		/// <summary>
		/// A shape file's attribute table needs at least one column.
		/// </summary>
		internal static void CheckDatabaseColumnsIsEmpty(IEnumerable<DbfColumn> databaseColumns, string parameterName)
		{
			if (!databaseColumns.Any())
			{
				throw new ArgumentException(ExceptionDescription.DbfColumnsIsEmpty, parameterName);
			}
		}

		/// <summary>
		/// Only UPDATE statements run against a shape file's attribute table: adding or deleting
		/// rows there would part them from the shapes they belong to.
		/// </summary>
		internal static void CheckSqlStatementIsSupported(string sqlStatement)
		{
			if (!sqlStatement.TrimStart().StartsWith("UPDATE ", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotSupportedException(ExceptionDescription.NotSupportedSqlQueryMode);
			}
		}
	}
}
