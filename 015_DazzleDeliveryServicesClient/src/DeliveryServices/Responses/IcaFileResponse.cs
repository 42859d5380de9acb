/*
 * Turns a delivery-service ICA launch reply into a launch outcome. On HTTP success the XML body is
 * deserialized into LaunchResultDto, and its OK, Retry or Failed status fills IcaFile, the retry
 * fields, or a specific error ResponseStatus. HTTP failures and unreadable bodies both leave
 * LaunchStatus as Failed, and an unreadable body also sets GeneralError. For errors,
 * SetErrorStatus sets LaunchStatus and Status together.
 */
using System;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class IcaFileResponse : AbstractProcessedResponse, IIcaFileResponse
    {
        public IcaLaunchResponseStatus LaunchStatus { get; private set; }
        public string IcaFile { get; private set; }
        public DateTime RetryTime { get; private set; }
        public Uri RetryUri { get; private set; }
        public string RetryReason { get; private set; }

        public IcaFileResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            // Status has already been set by the base class from the raw failure, so only the
            // launch status is recorded here.
            LaunchStatus = IcaLaunchResponseStatus.Failed;
        }

        protected override void ProcessSuccessResponse()
        {
            var launchResultDto = DeserializeLaunchResult();
           
            // A null result, including the one returned after a caught deserialization error,
            // becomes GeneralError.
            if (launchResultDto==null)
            {
                SetErrorStatus(ResponseStatus.GeneralError);
                return;
            }

            switch (launchResultDto.Status)
            {
                case LaunchResultDto.LaunchStatus.OK:
                    SetSuccessResponse(launchResultDto);
                    break;
                case LaunchResultDto.LaunchStatus.Retry:
                    SetRetryResponse(launchResultDto);
                    break;
                case LaunchResultDto.LaunchStatus.Failed:
                    SetFailureResponse(launchResultDto);
                    break;
                default:
                    // Any other launch status throws out of the constructor, since nothing in the
                    // construction chain catches it.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private LaunchResultDto DeserializeLaunchResult()
        {
            try
            {
                // Any exception is logged with the request URI and turned into null for the caller
                // to handle.
                return (XmlSerializerEx.DeserializeEx<LaunchResultDto>(Response.Content));
            }
            catch(Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to deserialize ICA launch response from service at {0}", Response.RequestUri);
                return null;
            }
        }

        private void SetSuccessResponse(LaunchResultDto launchResultDto)
        {
            LaunchStatus = IcaLaunchResponseStatus.OK;
            IcaFile = launchResultDto.ResultDetail.Ica;
        }

        private void SetRetryResponse(LaunchResultDto launchResultDto)
        {
            LaunchStatus = IcaLaunchResponseStatus.Retry;
            // Retry.After is a number of seconds from now in local time; for example, 30 at
            // 10:00:00 gives a RetryTime of 10:00:30.
            RetryTime = DateTime.Now.AddSeconds(launchResultDto.ResultDetail.Retry.After);
            // new Uri throws for a string that is not an absolute URI, and that exception leaves
            // the constructor.
            RetryUri = new Uri(launchResultDto.ResultDetail.Retry.Url);
            RetryReason = launchResultDto.ResultDetail.Retry.Reason;
        }

        private void SetErrorStatus(ResponseStatus ResStatus)
        {
            LaunchStatus = IcaLaunchResponseStatus.Failed;
            Status = ResStatus;
        }

        private void SetFailureResponse(LaunchResultDto dto)
        {
            // Error ids are matched by exact, case-sensitive comparison, and an unrecognised id
            // falls through to GeneralError. Each branch sets LaunchStatus to Failed along with
            // the specific status.
            if (dto.ResultDetail.Error.Id == "NoMoreActiveSessions")
            {
                SetErrorStatus(ResponseStatus.SessionLimitExceeded);
            }
            else if (dto.ResultDetail.Error.Id == "UnavailableDesktop")
            {
                SetErrorStatus(ResponseStatus.UnavailableDesktop);
            }
            else if (dto.ResultDetail.Error.Id == "AppRemoved")
            {
                SetErrorStatus(ResponseStatus.AppRemoved);
            }
            else if (dto.ResultDetail.Error.Id == "NotLicensed")
            {
                SetErrorStatus(ResponseStatus.NotLicensed);
            }
            else if (dto.ResultDetail.Error.Id == "CouldNotConnectToWorkstation")
            {
                SetErrorStatus(ResponseStatus.CouldNotConnectToWorkstation);
            }
            else if (dto.ResultDetail.Error.Id == "WorkstationInMaintenance")
            {
                SetErrorStatus(ResponseStatus.WorkstationInMaintenance);
            }
            else
            {
                SetErrorStatus(ResponseStatus.GeneralError);
            }

            Tracer.DServices.CallCompletedWithError("ICA launch failed from delivery service at {0}; reason: {1}", Response.RequestUri, dto.ResultDetail.Error.Id);
        }
    }
}
