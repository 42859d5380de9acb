namespace Dazzle.DeliveryServicesClient
{
  using System;

  using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
  using Dazzle.Model;
  using Dazzle.BaseClassLibrary;
  using Dazzle.Logger;

  /// <summary>
  /// Provider for a delivery services store, giving resource images, icons, subscriptions and the
  /// inactivity log-off hooks.
  /// </summary>
  public interface IDeliveryServicesProvider : IProvider, IDbDump, IICAProvider, IRADProvider
  {
    #region Methods (2) 

    /// <summary>
    /// Returns the image for the resource at the requested pixel size, which ImageRequest places in
    /// the URL path.
    /// </summary>
    byte[] GetImage(IDeliveryServicesResource resource, int pixelSize);

    /// <summary>
    /// When allowCredUi is false, credential prompting is not allowed while the icon is fetched.
    /// </summary>
    byte[] GetIcon(IDeliveryServicesResource resource, bool allowCredUi);

    /// <summary>
    /// Subscribes to the requested <paramref name="resource"/>
    /// </summary>
    /// <param name="resource">Resource to subscribe to</param>
    /// <param name="allowCredUi">Whether or not credential prompting is allowed</param>
    /// <param name="workflowData">Optional data to pass in for the subscription exchange with the server.</param>
    /// <exception cref="CredentialsRequiredException">Thrown when the server returns 449 to the subscription request and 
    /// <paramref name="allowCredUi"/> is set to <b>false</b></exception>
    /// <exception cref="WebException">Thrown when the server details are invalid or can't be resolved</exception>
    /// <exception cref="ConnectionFailedException">Thrown when the server may be resolved to an address.</exception>
    /// <exception cref="SubscriptionUpdateException">Thrown when there was a general failure to subscribe</exception>
    ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData workflowData, bool allowCredUi);

    /// <summary>
    /// Unsubscribes from the requested <paramref name="resource"/>
    /// </summary>
    /// <param name="resource"></param>
    /// Resource to unsubscribe from
    /// <param name="allowCredUi"></param>
    /// Whether or not credential prompting is allowed
    void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi);

    /// <summary>
    /// Refreshes properties of a resource subscription (not whether or not subscribed to resource).
    /// The server property falls out of date if a user subscribes to a resource on one machine
    /// and then attempts to unsubscribe on another, by having refreshed the properties before
    /// unsubscribing the client can always act on the most recent information.
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="allowCredUi"></param>
    void RefreshResource(IDeliveryServicesResource resource, bool allowCredUi);

    /// <summary>
    /// Updates the resource with the local desired display location order.
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="allowCredUi"></param>
    void SetServerDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi);

    /// <summary>
    /// Returns the provider's service of type T.
    /// </summary>
    T GetServices<T>();
    string GetProperty(string v);
    void UpdateProperties(string prop, string value);

    #line 1 "InactivityLogOff"
    /// <summary>
    /// Raised when log-off because of inactivity starts.
    /// </summary>
    Action<InactivityLogOffArgs> InactivityLogOffInitiated { get; set; }  
    void LogOffHandler(bool isExplicitLogoff);
    void ResetInactivityTimer();    
    void InitiateInactivityTimerLogOff();
    #line hidden

    /// <summary>
    /// In some scenarios (e.g. minCLStore), if the last log off time is
    /// earlier than configured time then, logoff user.
    /// </summary>
    /// <returns></returns>
    bool CheckIfItsTimetoLogOffOnStart();
    /// <summary>
    /// This method is to perform any provider specific operation that should happen before notifying
    /// user about the initialization completion
    /// (InitializationComplete)
    /// </summary>
    /// <param name="OnInitiated"></param>
    /// <param name="dispatcher"></param>
    void OnProviderInitialized(Action<InactivityLogOffArgs> OnInitiated, IDispatcher dispatcher);
    #endregion Methods 
  }

  /// <summary>
  /// A resource from a delivery services store, with the URLs used for its launch, record-launch,
  /// subscription, images and icon.
  /// </summary>
  public interface IDeliveryServicesResource : IResource, IDbDump
  {
    /// <summary>
    /// All the information should be on both; then we shall check local as soon as
    /// we get the resource page object the first time rather than waiting until after
    /// metadata has been downloaded
    /// </summary>
    /// <param name="resource">The full server side resource object</param>
    void MergeFromServerVersion(IDeliveryServicesResource resource);

    Uri ResourceUrl { get; }

    DeliveryServices.Uris.ImageUri BaseImageUrl { get; }
    DeliveryServices.Uris.ImageUri IconUrl { get; }

    Uri IcaLaunchUrl { get; }
    /// <summary>
    /// Used by RecordLaunchRequest, which reports to the server whether this URL is HTTPS.
    /// </summary>
    Uri RecordLaunchUrl { get; }
    Uri RadeLaunchUrl { get; }
    Uri SubscriptionUrl { get; }

    System.Collections.Generic.IList<FileType> FileTypes { get; }

    byte[] GetIcon(bool allowCredUi);

    RadeLicenseType RadeLicenseType { get; }
    RadeOfflineMode RadeOfflineMode { get; }

    Dazzle.ResourceProvider.ClientTypes ClientTypes { get; }

    string ContentAddress { get; }
    string ContentSSOAddress { get; }

    Dazzle.Model.ResourceType ResourceType { get; }
    string IdWithinFarm { get; }

    WorkflowTypes WorkflowTypes {get;}
    bool VPNLaunchHint { get; }
    bool? AggregatedResource { get; }
    string PublisherResourceId { get; }
    string PublisherName { get; }
    String ResourceKey { get; }    
  }
}
