/*
 * A Uri that carries an image thumbprint in its second-to-last path segment. Create throws
 * ArgumentException when the path has at most one segment, while TryCreate returns false for null,
 * empty or unparsable input instead of throwing.
 */
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Uris
{
    public class ImageUri : Uri
    {
        private string _thumbprint;

        private ImageUri(string uri)
            : base(uri)
        {
        }

        public string Thumbprint
        {
            get 
            {
                if (_thumbprint == null)
                {
                    _thumbprint = Segments[Segments.Length - 2].TrimEnd('/');
                }
                return _thumbprint;
            }
        }
        
        private bool HasThumbprint
        {
            get { return _thumbprint != null || Segments.Length > 1; }
        }

        public static ImageUri Create(string uri)
        {
            var imageUri = new ImageUri(uri);

            if (imageUri.HasThumbprint)
                return imageUri;
            
            throw new ArgumentException("uri contains no thumbprint");
        }

        public static bool TryCreate(string uri, out ImageUri outUri)
        {
            try
            {
                if (string.IsNullOrEmpty(uri))
                {
                    outUri = null;
                    return false;
                }

                var imageUri = new ImageUri(uri);
                // Returns true with a null outUri when the URI parses but has no thumbprint, so
                // callers must check outUri as well as the result.
                outUri = imageUri.HasThumbprint ? imageUri : null;
                return true;
            }
            catch
            {
                outUri = null;
                return false;
            }
        }
    }
}
