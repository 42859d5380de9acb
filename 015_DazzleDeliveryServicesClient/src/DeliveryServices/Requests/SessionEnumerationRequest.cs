/*
 * POST that asks for sessions by sending the given session parameters as XML, labelled with the
 * session-parameters content type.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
  using System;

  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;

  using Dazzle.BaseClassLibrary.Xml.Serialization;

  public class SessionEnumerationRequest : DSWebRequest
  {
    #region Constructors (1) 

    public SessionEnumerationRequest(Uri sessionsUri, SessionParametersDto sessionParameters)
      : base(sessionsUri)
    {
      Method = HttpMethod.POST;
      ContentType = ContentType.SessionParams;
      // ContentEncoding already holds the UTF-8 default here, because the base constructor runs
      // before this body.
      Content = XmlSerializerEx.Serialize(sessionParameters, ContentEncoding);
    }

    #endregion Constructors 

    #region Methods (1) 
    public override string ToString()
    {
      return "Enumerate sessions (" + Uri?.ToString() + ")";
    }

    #endregion Methods 
  }
}
