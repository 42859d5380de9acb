/*
 * Extracts the RADE launch content from a successful reply by deserializing its XML body into
 * LaunchResultDto and reading ResultDetail.Rade when the launch status is OK. Deserialization
 * errors and any non-OK launch status, Retry included, downgrade Status to GeneralError, so
 * RadFile is set only on a fully successful launch.
 */
using System;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class RadFileResponse : AbstractProcessedResponse, IRadFileResponse
    {
        public string RadFile { get; private set; }

        public RadFileResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("RADE launch request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            LaunchResultDto dto = DeserializeLaunchResult(Response);
            
            if (dto == null)
            {
                // Deserialization failed and was already logged, so RadFile stays null.
                Status = ResponseStatus.GeneralError;
                return;
            }
            else if (dto.Status == LaunchResultDto.LaunchStatus.OK)
            {
                RadFile = dto.ResultDetail.Rade;
            }
            else
            {
                ParseFailureResponseAndSetStatus(Response, dto);
            }
        }

        /// <summary>
        /// Static, so it depends only on the raw response passed in; exceptions are logged and
        /// returned as null.
        /// </summary>
        private static LaunchResultDto DeserializeLaunchResult(DSWebResponse httpResponse)
        {
            try
            {
                return (XmlSerializerEx.Deserialize<LaunchResultDto>(httpResponse.Content));
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to deserialize RADE launch response from service at {0}", httpResponse.RequestUri);
                return null;
            }
        }

        private void ParseFailureResponseAndSetStatus(DSWebResponse response, LaunchResultDto dto)
        {
            // Every non-OK launch status maps to the one GeneralError, and the error id from the
            // reply appears only in the log.
            Status = ResponseStatus.GeneralError;
            Tracer.DServices.Error("RADE launch failed from delivery service at {0}; reason: {1}", response.RequestUri, dto.ResultDetail.Error.Id);
        }
    }
}
