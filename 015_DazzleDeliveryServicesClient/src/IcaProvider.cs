/*
 * Downloads an ICA launch file from an ICA web service on behalf of a parent provider. GetICAFile
 * chooses the retry URL when one is given, otherwise the validated launch URL. GetIcaFileFromUrl
 * then builds fresh client launch parameters, adds share-file data from JSON stored earlier by
 * SetLaunchParam, and calls the service. It returns the file on OK, throws RetryException when the
 * service asks for a retry, and turns failed statuses and authentication exceptions into
 * CommsError through CommsErrorConverter. The stored JSON and its flag stay in place across
 * fetches until SetLaunchParam is called again.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using ReceiverLaunchParametersDto;

using Dazzle.Model.Authentication;

using Dazzle.BaseClassLibrary;

namespace Dazzle.DeliveryServicesClient
{

    /// <summary>
    /// Shape of one element in the JSON array passed to SetLaunchParam. Only shareFileData is read.
    /// </summary>
    public class LaunchParam
    {
        [JsonProperty(PropertyName = "shareFileData")]
        public string ShareFileData { get; set; }
    }

    public class IcaProvider : Model.IICAProvider
    {
        private readonly IIcaService _icaWebService;
        private readonly string _logPrefix;
        private readonly IProvider _parentProvider;
        /// <summary>
        /// Set by SetLaunchParam. When true, every later fetch tries to parse _strJasonLaunchParam.
        /// </summary>
        private bool _bIsParamAvailable = false;

        private string _strJasonLaunchParam = "";

        public IcaProvider(IIcaService icaWebService, string logPrefix, IProvider provider)
        {
            _icaWebService = icaWebService;
            _logPrefix = logPrefix;
            _parentProvider = provider;
        }

        /// <summary>
        /// A non-empty retryUrl takes precedence over launchUrl. The out parameter url reports
        /// which of the two was used.
        /// </summary>
        public string GetICAFile(string launchUrl, string retryUrl, bool allowCredUi, out string url, bool isRequestForPreLaunch, string transactionId)
        {
            using (Tracer.DServices.Block("{0} GetICAFile {1} {2} {3} {4}", _logPrefix, launchUrl, retryUrl, allowCredUi, isRequestForPreLaunch))
            {
                // This checks only that the string is non-empty. A value that is not an absolute
                // URI fails later, when new Uri is built from it.
                if (UriIsValidForLaunch(retryUrl))  
                {
                    
                     url = retryUrl;
                    return GetIcaFileFromUrl(url, allowCredUi, transactionId);
                }
                // Throws ArgumentException when launchUrl is null or empty, so at least one of the
                // two URLs must be present.
                ValidateUrlForLaunch(launchUrl); 
                return GetIcaFileFromUrl(url = launchUrl, allowCredUi, transactionId);
            }
        }

        /// <summary>
        /// Only the exact empty string clears the stored parameter. Null or any other string sets
        /// the flag and is stored without parsing, since parsing is deferred to each fetch. The
        /// method always returns true.
        /// </summary>
        public bool SetLaunchParam(string strJasonLaunchParam)
        {
            Tracer.DServices.Trace("IcaProvider -- SetLaunchParam -- Launch patameter is : {0}", strJasonLaunchParam);

            if ("" != strJasonLaunchParam)
            {
                _bIsParamAvailable = true;
                _strJasonLaunchParam = strJasonLaunchParam;
            }
            else
            {
                _bIsParamAvailable = false;
                _strJasonLaunchParam = "";
            }
            

            return true;
        }

        private static bool UriIsValidForLaunch(string retryUri)
        {
            return !string.IsNullOrEmpty(retryUri);
        }

        private string GetIcaFileFromUrl(string launchUri, bool allowCredUi, string transactionId)
        {
            try
            {
                // The parameters are rebuilt on every call, so StartIfdcd carries the time of this
                // request.
                ReceiverLaunchParametersDto.ReceiverLaunchParametersDto content = GetIcaLaunchParams(); 
                    
                // JSON failures are logged and swallowed, so the launch goes ahead without
                // share-file data rather than failing.
                try
                {
                    if (_bIsParamAvailable)
                    {
                        string strShareFileData = "";

                        // The JSON must be an array. Only its first element's shareFileData is
                        // used, and an empty array sets ShareFileData to "".
                        List<LaunchParam> objlistsFareFile = JsonConvert.DeserializeObject<List<LaunchParam>>(_strJasonLaunchParam);

                        if (objlistsFareFile.Count > 0)
                        {
                            strShareFileData = objlistsFareFile.ElementAt(0).ShareFileData;
                        }
                        content.ShareFileData = strShareFileData;
                        Tracer.DServices.Error("Updated launch parameter with: {0}", strShareFileData);
                    }
                }
                catch (Exception x)
                {

                    Tracer.DServices.Error("Exception while parsing the Json with message : {0}", x.Message);
                }

                // new Uri throws for a string that is not an absolute URI. Only DSAuthException is
                // caught below, so that exception reaches the caller unchanged.
                IIcaFileResponse response = _icaWebService.GetIcaFile(allowCredUi, _parentProvider.FriendlyName, transactionId, new Uri(launchUri), content);

                if (response.Status == ResponseStatus.Success)
                {
                    switch (response.LaunchStatus)
                    {
                        case IcaLaunchResponseStatus.OK:
                            Tracer.DServices.Error("Successfully able to add startIDFCD info in Icafile");
                            Tracer.DServices.Trace(DateTime.UtcNow.ToString("HH:mm:ss:fff") + ": ResourceLaunch_IcafileDownloadComplete");
                            return response.IcaFile;
                        case IcaLaunchResponseStatus.Retry:
                            // retrySpan is the gap from local now to RetryTime. For example, a
                            // RetryTime 10 seconds ahead gives about 10 seconds, and a time
                            // already past gives a negative span.
                            throw new RetryException{retrySpan = response.RetryTime - DateTime.Now, retryKey = response.RetryUri.ToString(), retryReason = response.RetryReason};
                        default:
                            throw new InvalidOperationException("This should not be possible.");
                    }
                }
                else
                {
                    // Only non-success statuses reach this point, so the converter never returns
                    // null here.
                    throw CommsErrorConverter.Convert(response, _parentProvider);
                }
            }
            catch (DSAuthException authenticationException)
            {
                // Authentication failures raised inside the try, including by the service call,
                // are rethrown as CommsError.
                throw CommsErrorConverter.Convert(authenticationException, _parentProvider);
            }
        }

        private static ReceiverLaunchParametersDto.ReceiverLaunchParametersDto GetIcaLaunchParams()
        {
            // ClientName and DeviceId both use the machine name.
            return new ReceiverLaunchParametersDto.ReceiverLaunchParametersDto
                {
                    ClientName = Environment.MachineName,
                    ClientAddress = HostIPAddr.GetClientIPAddress(),
                    Display = DisplayTypeDto.Windowed,
                    DeviceId = Environment.MachineName,
                    ShowDesktopViewer = Config.UseDesktopViewer,
                    StartIfdcd = getCurrentTimeSinceEpoch()
                };
        }

        /// <summary>
        /// Milliseconds since the Unix epoch in UTC, rounded to a whole number by the "0" format.
        /// For example, 1500.6 ms gives "1501".
        /// </summary>
        public static string getCurrentTimeSinceEpoch()
        {
            TimeSpan t1 = DateTime.UtcNow - new DateTime(1970, 1, 1);
            double timestamp = t1.TotalMilliseconds;
            return string.Format("{0:0}", timestamp);
        }

        private static void ValidateUrlForLaunch(string launchUrl)
        {
            if (string.IsNullOrEmpty(launchUrl))
            {
                throw new ArgumentException("Either launchUrl or retryUrl must be a valid absolute Uri, Invalid LaunchUrl:{0}", launchUrl);
            }
        }
    }
}
