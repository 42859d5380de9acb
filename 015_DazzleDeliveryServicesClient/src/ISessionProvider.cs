using Dazzle.BaseClassLibrary;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.SentryCrashReportingHelperDotnet;
using System;
using System.Collections.Generic;

namespace Dazzle.DeliveryServicesClient
{
  using Obrotro.DeliveryServices.Clients.AuthManagerUtils;
  using Obrotro.DeliveryServices.Clients.AuthManagerUtils.Output;
  using Obrotro.DeliveryServices.DazzleResources.Contract;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.GetCookies;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.Status;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.Status.ExtensibilityDtos;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.Status.MicroServicesDtos;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.Status.ReportingDtos;

  using Dazzle.BaseClassLibrary.Xml.Serialization;
  using Dazzle.DeliveryServicesClient.Model.Requests;
  using Dazzle.Logger;
  using Dazzle.Model;
  using Dazzle.SchadenfreudeEngine;
  using Dazzle.SchadenfreudeEngine.Policy;

  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;

  using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.Reporting;
  using Obrotro.DeliveryServices.Extensibility.Contract.DataTransferObjects;
  using Obrotro.DeliveryServices.Extensibility.Contract.DataTransferObjects.PolicyStatus;

#line 1 "InactivityLogOff"

#line hidden
  using Newtonsoft.Json;

  /// <summary>
  /// This interface defines method that provide access to the delivery services farm's sessions support.
  /// </summary>
  public interface ISessionProvider
  {
    /// <summary>
    /// Sessions come back through the out parameter, and the returned status gives the outcome of
    /// the call. backgroundReconnect defaults to false.
    /// </summary>
    ResponseStatus EnumerateSessions(bool allowCredUi, Uri baseServiceUri, out IList<SessionDto> sessions, bool backgroundReconnect = false);
  }
}
