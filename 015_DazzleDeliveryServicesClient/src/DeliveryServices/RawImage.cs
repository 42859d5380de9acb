
/*
 * Holds raw image bytes with a format mapped from their content type; Accepts tells, before
 * construction, whether a content type maps to a known format.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class RawImage
    {
        public readonly byte[] Bytes;

        public readonly RawImageFormat Format;

        public RawImage(byte[] content, ContentType contentType)
        {
            Bytes = content;
            Format = RawImageFormatMapping.ToRawFormat(contentType);
        }

        public static bool Accepts(ContentType type)
        {
            return RawImageFormatMapping.IsKnownType(type);
        }
    }
}
