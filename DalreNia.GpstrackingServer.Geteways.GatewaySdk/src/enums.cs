/*
 * Declares two enums: MimeType pairs each content kind with a MIME string in a StringValue
 * attribute, and ResultCode gives a two-state outcome.
 */
namespace DalreNia.GpstrackingServer.Geteways.GatewaySdk
{
    public enum MimeType
    {
        [StringValue("text/plain")]
        Text,
        [StringValue("text/html")]
        Html,
        [StringValue("image/gif")]
        Gif,
        [StringValue("image/jpeg")]
        Jepg,
        [StringValue("image/x-png")]
        Png,
        [StringValue("image/tiff")]
        Tiff,
        [StringValue("image/x-ms-bmp")]
        Bmp,
        [StringValue("audio/x-wav")]
        Wav,
        [StringValue("video/mpeg")]
        Mpeg,
        [StringValue("video/quicktime")]
        Quicktime,
        [StringValue("video/x-msvideo")]
        Msvideo,
        [StringValue("application/rtf")]
        Rtf,
        [StringValue("application/pdf")]
        Pdf,
        [StringValue("application/x-tar")]
        Tar,
        [StringValue("application/x-gtar")]
        Gtar,
        [StringValue("application/zip")]
        Zip,
        [StringValue("application/ms-excel")]
        Excel,
        [StringValue("application/ms-powerpoint")]
        Powerpoint,
        [StringValue("application/msword")]
        Word,
        /// <summary>
        /// Custom carries the literal "custom" rather than a real media type.
        /// </summary>
        [StringValue("custom")]
        Custom
    }

    /// <summary>
    /// With int as its base, Success is 0 and Error is 1, so inserting members before them would
    /// shift those values.
    /// </summary>
    public enum ResultCode : int
    {
        Success,
        Error
    }
}
