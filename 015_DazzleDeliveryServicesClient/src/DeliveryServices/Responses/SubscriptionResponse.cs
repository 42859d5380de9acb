/*
 * Interprets the reply to a subscription request, treating 200 and 202 as success. A non-empty
 * body is deserialized either as a subscription result, giving the server's resource state and
 * properties, or, when the content type is SubscriptionConflict, as a conflict. A conflict sets
 * Status to GeneralError and classifies the reason. Both paths pass the body through the legacy
 * conversion first and log the properties received, and any parse error becomes GeneralError.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.BaseClassLibrary.Collections.Generic;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SubscriptionResponse : AbstractProcessedResponse, ISubscriptionResponse
    {
        public ServerSubscriptionState ResourceState { get; private set; }
        public ISubscriptionData SubscriptionData { get; private set; }
        public SubscriptionConflictStatus Conflict { get; private set; }

        public SubscriptionResponse(DSWebResponse response) 
            : base(response)
        {
        }

        /// <summary>
        /// Accepted counts as success here while 204 does not; a 202 gets Success from the base,
        /// because only 204 maps to NoContent.
        /// </summary>
        protected override bool IsSuccessfulResponse()
        {
            return Response.Status == HttpStatusCode.OK || Response.Status == HttpStatusCode.Accepted;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Subscription request failed with HTTP code {0}, mime type {1}, from service at {2}", Response.Status, Response.ContentType, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                // With an empty body nothing is parsed, so ResourceState, SubscriptionData and
                // Conflict keep their default values and Status stays as the base set it.
                if (Response.Content.Length > 0)
                {
                    if (Response.ContentType != ContentType.SubscriptionConflict)
                    {
                        DeserialzeDtoAndSetData();
                    }
                    else
                    {
                        DeserialzeConflictDtoAndSetData();
                    }
                }
            }
            catch (Exception e)
            {
                Tracer.DServices.Error(e, "Error while parsing subscription response.");
                SetErrorStatus();
            }
        }

        private void DeserialzeDtoAndSetData()
        {
            var subscriptionResultDto = Deserialize<SubscriptionResultDto>(
                DeliveryServicesV1Handler.ConvertLegacySubscriptionResponseifNecessary(Response.Content, Response.RequestUri)
                );

            ResourceState = ServerSubscriptionStateConverter.FromDto(subscriptionResultDto.Status);
            SubscriptionData = DSSubscriptionData.FromDto(subscriptionResultDto.Properties);
            Conflict = SubscriptionConflictStatus.None;

            Trace(SubscriptionData);
        }

        private void DeserialzeConflictDtoAndSetData()
        {
            var conflictDto = Deserialize<SubscriptionConflictDto>(
                DeliveryServicesV1Handler.ConvertLegacySubscriptionResponseifNecessary(Response.Content, Response.RequestUri)
            );
            
            // A conflict reply carries no resource state, so Unknown is used, and Status becomes
            // GeneralError even though the HTTP call succeeded.
            ResourceState = ServerSubscriptionState.Unknown;
            SubscriptionData = DSSubscriptionData.FromDto(conflictDto.Properties);           
            Conflict = ParseConflictReason(conflictDto.Reason);
            Status = ResponseStatus.GeneralError;

            Trace(SubscriptionData);
        }

        private static TDto Deserialize<TDto>(byte[] responseContent)
        {
            TDto dto = XmlSerializerEx.Deserialize<TDto>(responseContent);

            if (dto == null)
            {
                // Throwing on a null result routes it into the catch in ProcessSuccessResponse,
                // which sets GeneralError.
                throw new SerializationException(typeof(TDto) + " was deserialized to a null object");
            }

            return dto;
        }

        private void SetErrorStatus()
        {
            Status = ResponseStatus.GeneralError;
        }

        private static SubscriptionConflictStatus ParseConflictReason(string reason)
        {
            // Only these two exact reasons count as a workflow conflict; any other reason,
            // including null, is InvalidResourceState.
            return (reason == "GeneralWorkflowConflict" || reason == "MissingSubscriptionReasonAnswer")
                       ? SubscriptionConflictStatus.Workflow
                       : SubscriptionConflictStatus.InvalidResourceState;
        }

        private static void Trace(ISubscriptionData subscriptionData)
        {
            // Logs nothing when there are no properties; otherwise each item is written as
            // key=values, with items separated by semicolons.
            if (subscriptionData.Items.Any())
            {
                var subscriptionProps = subscriptionData.Items.Select(item => item.Key + "=" + item.Value.StringJoin(", "));
                Tracer.DServices.Trace("Got subscription properties: " + subscriptionProps.StringJoin("; "));
            }
        }
    }
}
