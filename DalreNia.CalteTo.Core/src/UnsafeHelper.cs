using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// Quick image loading for the raster sources.
	/// </summary>
	internal static class UnsafeHelper
	{
		/// <summary>
		/// Loads the image from a copy of the file's bytes, without the full check of its data,
		/// and leaves the file unlocked. Throws InvalidOperationException when the image cannot be
		/// read this way, so that the caller can fall back to the plain Bitmap constructor.
		/// </summary>
		internal static Bitmap FastLoadImageFromFile(string fileName)
		{
			try
			{
				using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(fileName)))
				using (Image image = Image.FromStream(stream, false, false))
				{
					return new Bitmap(image);
				}
			}
			catch (ArgumentException ex)
			{
				throw new InvalidOperationException(ExceptionDescription.GdipLoadImageFromFileError, ex);
			}
			catch (ExternalException ex)
			{
				throw new InvalidOperationException(ExceptionDescription.GdipLoadImageFromFileError, ex);
			}
		}
	}
}
