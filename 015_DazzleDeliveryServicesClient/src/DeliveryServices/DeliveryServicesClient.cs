/*
 * Defines the media types the client works with and a two-way mapping between image media types
 * and RawImageFormat. ContentType instances are singletons that register themselves in a shared
 * list as they are created. Convert can therefore turn a header string back into the same
 * instance, and the dictionaries and comparisons here depend on that reference identity.
 * RawImageFormatMapping and GetImageFileType look those singletons up in private tables to pick a
 * raw format or a file extension.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Xml.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Obrotro.DeliveryServices.Mvc.Contract;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public static class RawImageFormatMapping
    {
        /// <summary>
        /// Both Bmp and XBmp map to RawImageFormat.Bmp, so the table is not one-to-one in the
        /// reverse direction.
        /// </summary>
        private static readonly Dictionary<ContentType, RawImageFormat> typeMap = new Dictionary<ContentType, RawImageFormat>() {
            { ContentType.Png, RawImageFormat.Png},
            { ContentType.Gif, RawImageFormat.Gif},
            { ContentType.Jpg, RawImageFormat.Jpg},
            { ContentType.Tiff, RawImageFormat.Tiff},
            { ContentType.Bmp, RawImageFormat.Bmp},
            { ContentType.XBmp, RawImageFormat.Bmp}
        };

        public static bool IsKnownType(ContentType contentType)
        {
            return typeMap.ContainsKey(contentType);
        }

        public static bool IsKnownType(RawImageFormat imageFormat)
        {
            return typeMap.ContainsValue(imageFormat);
        }

        /// <summary>
        /// Throws ArgumentException for any type outside the table, such as Json or Svg, instead of
        /// returning a default.
        /// </summary>
        public static RawImageFormat ToRawFormat(ContentType contentType)
        {
            if (!IsKnownType(contentType))
            {
                throw new ArgumentException("Unknown image content type " + contentType);
            }

            return typeMap[contentType];
        }

        public static ContentType ToContentType(RawImageFormat imageFormat)
        {
            if (!IsKnownType(imageFormat))
            {
                throw new ArgumentException("Unknown image format " + imageFormat.ToString());
            }

            // Bmp has two keys, so the result for RawImageFormat.Bmp is whichever of Bmp or XBmp
            // the enumeration reaches first.
            return typeMap.Where(kvp => kvp.Value == imageFormat)
                          .Select(kvp => kvp.Key).First();
        }
    }

    public class ContentType
    {
        /// <summary>
        /// Must stay declared before the static instances, because static initializers run in text
        /// order and each constructor adds itself to this list.
        /// </summary>
        private static readonly List<ContentType> KnownTypes = new List<ContentType>();

        public static readonly ContentType Resources = new ContentType("application/vnd.obrotro.resources+xml");
        public static readonly ContentType LaunchParams = new ContentType("application/vnd.obrotro.launchparams+xml");
        public static readonly ContentType SubscriptionResult = new ContentType("application/vnd.obrotro.subscriptionresult+xml");
        public static readonly ContentType SubscriptionConflict = new ContentType("application/vnd.obrotro.subscriptionconflict+xml");
        public static readonly ContentType SubscriptionUpdate = new ContentType("application/vnd.obrotro.subscriptionupdate+xml");
        public static readonly ContentType SessionParams = new ContentType("application/vnd.obrotro.sessionparams+xml");
        public static readonly ContentType Endpoints = new ContentType("application/vnd.obrotro.endpoints+xml");
        public static readonly ContentType Discovery = new ContentType("application/vnd.obrotro.discovery+xml");
        public static readonly ContentType OldDiscovery = new ContentType("application/vnd.obrotro.receiver.configure");
        public static readonly ContentType CASTicketResponse = new ContentType("application/vnd.obrotro.ticketresponse+xml");
        public static readonly ContentType PushEventsServiceResponse = new ContentType("*/*");
        public static readonly ContentType LeasingEndpointsResponse = new ContentType("application/xml");

        public static readonly ContentType Png = new ContentType("image/png");
        public static readonly ContentType Gif = new ContentType("image/gif");
        public static readonly ContentType Jpg = new ContentType("image/jpeg");
        public static readonly ContentType Tiff = new ContentType("image/tiff");
        public static readonly ContentType Bmp = new ContentType("image/bmp");
        public static readonly ContentType XBmp = new ContentType("image/x-bmp");
        public static readonly ContentType Json = new ContentType("application/json");
        public static readonly ContentType TextPlain = new ContentType("text/plain");

        public static readonly ContentType Apng = new ContentType("image/apng");
        public static readonly ContentType Ico = new ContentType("image/x-icon");
        public static readonly ContentType Svg = new ContentType("image/svg+xml");
        public static readonly ContentType WebP = new ContentType("image/webp");

        /// <summary>
        /// None and Unknown both hold null text and print as "&lt;no type&gt;"; they are told apart
        /// only by reference.
        /// </summary>
        public static readonly ContentType None = new ContentType(null);

        public static readonly ContentType Unknown = new ContentType(null);

        /// <summary>
        /// Keyed by instance reference, since ContentType does not override Equals or GetHashCode;
        /// XBmp and the non-image types have no entry.
        /// </summary>
        private static readonly Dictionary<ContentType, string> imageContentDictionary = new Dictionary<ContentType, string>
        {
            {Bmp, ".bmp" },
            {Png, ".png" },
            {Tiff, ".tif" },
            {Jpg, ".jpg" },
            {Gif, ".gif" },
            {Apng, ".apng" },
            {Svg, ".svg" },
            {Ico, ".ico" },
            {WebP, ".webp" }
        };

        private readonly string _value;

        private ContentType(string value)
        {
            _value = value;
            // ContentType keeps reference equality, so this check only skips the very same
            // instance, and every new object is added.
            if (!KnownTypes.Contains(this))
            {
                KnownTypes.Add(this);
            }
        }

        public override string ToString()
        {
            return _value ?? "<no type>";
        }

        /// <summary>
        /// Walks KnownTypes in registration order and returns the first instance whose text matches
        /// exactly and case-sensitively. For example, "image/png" gives Png, "IMAGE/PNG" gives
        /// Unknown, and "&lt;no type&gt;" gives None because None is registered before Unknown.
        /// </summary>
        public static ContentType Convert(string type)
        {
            if (type == null)
            {
                return None;
            }

            foreach (var knownType in KnownTypes)
            {
                if (knownType.ToString().Equals(type))
                {
                    return knownType;
                }
            }

            return Unknown;
        }

        /// <summary>
        /// An unrecognised string becomes a new instance that its constructor registers, so later
        /// Convert calls return that same object; null still yields None.
        /// </summary>
        public static ContentType ConvertAndCreateContentTypeIfAbsent(string type)
        {
            ContentType contentType = Convert(type);
            if (contentType.Equals(Unknown))
            {
                return new ContentType(type);
            }
            return contentType;
        }

        public static string GetImageFileType(ContentType contentType)
        {
            string fileExtension = string.Empty;

            // TryGetValue sets the out value to null on a miss, so types without an extension,
            // such as XBmp, return null rather than the empty string.
            imageContentDictionary.TryGetValue(contentType, out fileExtension);

            return fileExtension;
        }
    }

}
