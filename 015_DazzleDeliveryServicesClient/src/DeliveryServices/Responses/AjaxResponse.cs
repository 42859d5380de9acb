/*
 * Turns a raw DSWebResponse into fields an ajax caller can read: the status code as text, the
 * token, the body, a selection of headers, and a success flag with a ResponseStatus. All of this
 * is done in the constructor through ProcessAjaxResponse, so the object is filled once it is
 * built; its ProcessSuccessResponse override is empty. When a save id is given, the reply is 200
 * and its content type maps to an image file type, SaveAsFile writes the body to disk. In that
 * case ResponseBody holds a base64 data URL or a file URI instead of the body text. In every other
 * case the body bytes are decoded as text.
 */
using System;
using System.IO;
using System.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Dazzle.Logger;

    public class AjaxResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// Newline-separated "name:value" pairs, one for each header whose name starts with one of
        /// the two prefixes tested below; null when no header matches.
        /// </summary>
        public string ResponseHeaders { get; set; }

        public string ResponseBody { get; set; }

        public bool Success { get; set; }

        public string ResponseStatus { get; set; }

        public string ResponseToken { get; set; }

        /// <summary>
        /// saveAsFile is the id an image body is stored under; null or empty keeps the body as
        /// text.
        /// </summary>
        public AjaxResponse(DSWebResponse response, string saveAsFile) : base(response)
        {
            ProcessAjaxResponse(saveAsFile);
        }

        private void ProcessAjaxResponse(string saveAsFile)
        {
            byte[] responseBody;
            // The numeric code as text, e.g. HttpStatusCode.NotFound gives "404".
            ResponseStatus = ((int)Response.Status).ToString();
            responseBody = Response.Content;
            ResponseToken = Response.Token;
            try
            {
                // A null or empty file type sends the body down the text path even when a save id
                // was given.
                string fileExt = ContentType.GetImageFileType(Response.ContentType);
                if (!string.IsNullOrEmpty(saveAsFile) && Response.Status == HttpStatusCode.OK && !string.IsNullOrEmpty(fileExt))
                {
                    Tracer.Web.Trace("Contenttype = {0}, Filetype = {1}", Response.ContentType, fileExt);
                    ResponseBody = SaveAsFile(saveAsFile, fileExt, new MemoryStream(responseBody));
                }
                else
                {
                    // StreamReader decodes with its default UTF-8 handling and BOM detection; an
                    // empty body gives an empty string.
                    using (var sr = new StreamReader(new MemoryStream(responseBody)))
                    {
                        ResponseBody = sr.ReadToEnd();
                        Tracer.Web.Trace("Response len= {0}", ResponseBody.Length);
                    }
                }

                // hs stays null until the first matching header so no leading newline is written,
                // e.g. two matches give "A:1\nB:2".
                string hs = null;
                foreach (var h in Response.Headers.AllKeys)
                {
                    if (h.StartsWith("X-Obrotro-Application") || h.StartsWith("ObrotroWebReceiver-Authenticate"))
                    {
                        Tracer.Web.Trace("Add response header: {0}", h);
                        if (hs == null)
                        {
                            hs = h + ":" + Response.Headers[h];
                        }
                        else
                        {
                            hs = hs + "\n" + h + ":" + Response.Headers[h];
                        }
                    }
                }
                ResponseHeaders = hs;

                // Every code from 200 through 399 counts as success, and this range is tested
                // before the specific error codes.
                if (((int)Response.Status >= 200) && ((int)Response.Status < 400))
                {
                    Success = true;
                    Status = Dazzle.DeliveryServicesClient.DeliveryServices.Responses.ResponseStatus.Success;
                }
                else if (Response.Status == System.Net.HttpStatusCode.Unauthorized)
                {
                    Success = false;
                    Status = Dazzle.DeliveryServicesClient.DeliveryServices.Responses.ResponseStatus.CredentialsError;
                    Tracer.DServices.Error("ProcessAjaxResponse returned unauthorized credentials error with Status = {0}", Response.Status.ToString());
                }
                else if (Response.Status == System.Net.HttpStatusCode.ServiceUnavailable)
                {
                    Success = false;
                    Status = Dazzle.DeliveryServicesClient.DeliveryServices.Responses.ResponseStatus.ServiceUnavailable;
                    Tracer.DServices.Error("ProcessAjaxResponse returned serviceUnavailable error with Status = {0}", Response.Status.ToString());
                }
                else if (Response.Status.ToString() == 1000.ToString())
                {
                    Success = false;
                    Status = Dazzle.DeliveryServicesClient.DeliveryServices.Responses.ResponseStatus.RequestTimeout;
                    Tracer.DServices.Error("ProcessAjaxResponse returned Request timed out upon no response with Status = {0}", Response.Status.ToString());
                }
                else
                {
                    Success = false;
                    Status = Dazzle.DeliveryServicesClient.DeliveryServices.Responses.ResponseStatus.GeneralError;
                    Tracer.DServices.Error("ProcessAjaxResponse returned error with Status = {0}", Response.Status.ToString());
                }
            }
            catch (Exception ex)
            {
                // Errors from reading the body, saving the file or reading headers end here;
                // Success is cleared, while Status and any fields set before the throw keep their
                // values.
                Tracer.DServices.Error(ex, "Exception whilst handing ajax response");
                Success = false;
            }
        }

        protected override void ProcessSuccessResponse()
        {
        }

        /// <summary>
        /// Reads the saved file back and embeds its bytes in a base64 data URL labelled image/png.
        /// </summary>
        static private string GetDataURL(string file)
        {
            var castFileStream = Convert.ToBase64String(File.ReadAllBytes(file));
            string retval = ("data:image/png;base64," + castFileStream).ToString();
            return retval;
        }

        /// <summary>
        /// The stored name is BigHash of id followed by ext, placed in an img folder under the web
        /// store directory; FileMode.Create in SaveAsFile replaces any file that already has that
        /// name.
        /// </summary>
        static public string ToStashedFileName(string id, string ext)
        {
            id = Utils.BigHash(id) + ext;
            return Path.Combine(Path.Combine(Config.WebStoreDirectory, @"img"), id);
        }

        /// <summary>
        /// Creates the folder if needed, copies content into the file in 64 KB chunks and disposes
        /// content. I/O errors are traced and rethrown, so callers see the exception. The return
        /// value is a data URL unless PWA support is enabled, when it is a file URI for the saved
        /// path.
        /// </summary>
        static public string SaveAsFile(string id, string ext, Stream content)
        {
            string file = ToStashedFileName(id, ext);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var buffer = new byte[65536];

                using (content)
                {
                    using (var outputStream = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        while (true)
                        {
                            // Read returns 0 only at end of stream, which ends the copy; a short
                            // read writes only the bytes actually read.
                            var read = content.Read(buffer, 0, buffer.Length);
                            if (read == 0)
                                break;
                            outputStream.Write(buffer, 0, read);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Web.Trace("Exception during saveAsFile {0}. rethrow", ex.Message);
                throw;
            }

            if (Config.PwaSupport != Config.PwaSupportCapability.Enabled)
            {
                return GetDataURL(file);
            }
            else
            {
                return new Uri(file).ToString();
            }
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Ajax request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
