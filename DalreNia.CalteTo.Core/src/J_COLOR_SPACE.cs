namespace DalreNia.CalteTo.Core
{
	/// <summary>
	/// JCS_UNKNOWN is 0, so an unset color space reads as unknown.
	/// </summary>
	internal enum J_COLOR_SPACE
	{
		JCS_UNKNOWN,/* error/unspecified */
		JCS_GRAYSCALE,/* monochrome */
		JCS_RGB,/* red/green/blue */
		JCS_YCbCr,/* Y/Cb/Cr (also known as YUV) */
		JCS_CMYK,/* C/M/Y/K */
		JCS_YCCK/* Y/Cb/Cr/K */
	}
}
