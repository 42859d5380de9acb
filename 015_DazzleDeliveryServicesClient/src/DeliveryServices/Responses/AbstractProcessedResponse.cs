/*
 * Wraps a raw DSWebResponse and classifies it once, during construction, into a ResponseStatus
 * plus whatever typed data a subclass extracts. The constructor asks IsSuccessfulResponse, sets
 * Status from the raw response's flags, and then hands control to ProcessSuccessResponse or
 * ProcessFailureResponse. Because Status is set first, subclasses may overwrite it afterwards.
 * These virtual calls run from the base constructor, so overrides execute before any derived
 * constructor body.
 */
using System.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public abstract class AbstractProcessedResponse : IProcessedResponse
    {
        protected readonly DSWebResponse Response;
        /// <summary>
        /// True only for a raw 503, the status the DSWebResponse failure factories fall back to
        /// when no HTTP response was received.
        /// </summary>
        public bool ShowAsCouldNotContactStore => Response != null && Response.Status == HttpStatusCode.ServiceUnavailable;
        public ResponseStatus Status { get; protected set; }

        protected AbstractProcessedResponse(DSWebResponse response)
        {
            Response = response;
            ProcessResponse();
        }

        private void ProcessResponse()
        {
            if (IsSuccessfulResponse())
            {
                SetStatusOnSuccess();
                ProcessSuccessResponse();
            }
            else
            {
                SetStatusOnFailure();
                ProcessFailureResponse();
            }
        }

        protected virtual bool IsSuccessfulResponse()
        {
            // A 204 also counts as success, and SetStatusOnSuccess then reports it as NoContent
            // rather than Success.
            return Response.Status == HttpStatusCode.OK || Response.Status == HttpStatusCode.NoContent;
        }

        protected abstract void ProcessSuccessResponse();
        protected abstract void ProcessFailureResponse();

        private void SetStatusOnSuccess()
        {
            Status = Response.IsNoContent ? ResponseStatus.NoContent : ResponseStatus.Success;
        }

        private void SetStatusOnFailure()
        {
            // Cancellation is tested first because DSWebResponse.Cancelled also sets a 401, which
            // would otherwise be reported as CredentialsError.
            if (Response.WasCancelled)
            {
                Status = Responses.ResponseStatus.UserCancelled;
            }
            else if (Response.IsCredentialsError)
            {
                Status = Responses.ResponseStatus.CredentialsError;
            }
            else if (Response.IsCertificateError)
            {
                Status = Responses.ResponseStatus.CertificateError;
            }
            else if (Response.AuthDomainChangedError)
            {
                Status = Responses.ResponseStatus.AuthDomainChanged;
            }
            else
            {
                Status = Responses.ResponseStatus.GeneralError;
            }

            Tracer.DServices.Error("Request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }
}
