/*
 * Builds a POST that changes a subscription. The constructor stores the update type and data and
 * serializes them into an XML update DTO with the machine name and client IP address. It asks for
 * either a subscription result or a conflict in reply.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;
  using System.Collections.Generic;
  using System.Xml.Serialization;

  using Dazzle.BaseClassLibrary.Net;
  using Dazzle.BaseClassLibrary.Xml.Serialization;
  using Dazzle.Model;

  using Obrotro.DeliveryServices.DazzleResources.Contract;

  public class SubscriptionUpdateRequest : DSWebRequest
  {
    #region Fields (2) 

    private readonly ISubscriptionData _subscriptionData;
    private readonly SubscriptionUpdateTypeDto _updateType;

    #endregion Fields 

    #region Constructors (1) 

    public SubscriptionUpdateRequest(Uri subscriptionUri, SubscriptionUpdateTypeDto updateType, ISubscriptionData subscriptionData)
      : base(subscriptionUri)
    {
      _subscriptionData = subscriptionData;
      _updateType = updateType;
      Accept = new AcceptHeaderValue(ContentType.SubscriptionResult, ContentType.SubscriptionConflict);

      // Serialization happens once at construction, so later changes to the subscription data
      // object do not change Content.
      Content = SerializeDataWithDto(_updateType, _subscriptionData, ContentEncoding);

      ContentType = ContentType.SubscriptionUpdate;
      Method = HttpMethod.POST;
    }

    #endregion Constructors 

    #region Methods (2) 

    // Private Methods (2) 

    private static string SerializeDataWithDto(SubscriptionUpdateTypeDto updateType, ISubscriptionData data, System.Text.Encoding encoding)
    {
      var subscribeDto = new SubscriptionUpdateDto();
      subscribeDto.UpdateType = updateType;
      subscribeDto.ClientName = Environment.MachineName;
      // Called without a URI, unlike AddAssignedInformation in DSWebRequest, which passes the
      // request URI.
      subscribeDto.ClientAddress = HostIPAddr.GetClientIPAddress();

      // Null data gives an empty property list rather than null, so the serialized DTO carries a
      // list in both branches.
      if (data != null)
      {
        subscribeDto.Properties = DSSubscriptionData.ToDto(data).Properties;
      }
      else
      {
        subscribeDto.Properties = new List<SubscriptionPropertyDto>();
      }

      return XmlSerializerEx.Serialize(subscribeDto, encoding);
    }

    private string GetDataAsString()
    {
      return _subscriptionData == null ? "<null>" : _subscriptionData.ToString();
    }

    #endregion Methods 
  }
}
