/*
 * Contract with one method that enumerates sessions under a base service URI. It returns a
 * response status and hands back the session list through an out parameter.
 */
using Dazzle.BaseClassLibrary;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;
using System.Collections.Generic;

namespace Dazzle.DeliveryServicesClient
{
  using Obrotro.DeliveryServices.DazzleResources.Contract;

  using Dazzle.BaseClassLibrary.Xml.Serialization;
  using Dazzle.Logger;
  using Dazzle.Model;

  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;



  using Newtonsoft.Json;

  /// <summary>
  /// This interface defines method that provide access to the delivery services farm's sessions support.
  /// </summary>
  public interface ISessionProvider
  {
    /// <summary>
    /// backgroundReconnect is false when omitted; C# requires each implementation to assign
    /// sessions before returning normally.
    /// </summary>
    ResponseStatus EnumerateSessions(bool allowCredUi, Uri baseServiceUri, out IList<SessionDto> sessions, bool backgroundReconnect = false);
  }
}
