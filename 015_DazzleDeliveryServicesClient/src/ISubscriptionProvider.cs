namespace Dazzle.DeliveryServicesClient
{
  using Dazzle.BaseClassLibrary;
  using Dazzle.Logger;
  using Dazzle.Model;
  using Dazzle.BaseClassLibrary.Net;
  /// <summary>
  /// This interface defines method that provide access to the delivery services farm's resource subscription support.
  /// </summary>
  public interface ISubscriptionProvider
  {
    #region Methods (3) 

    // Public Methods (3) 

    /// <summary>
    /// Subscribes to the requested <paramref name="resource"/>.
    /// </summary>
    /// <param name="resource"></param>
    /// Resource to subscribe to
    /// <param name="subscriptionData"></param>
    /// <param name="allowCredUi"></param>
    /// Whether or not credential prompting is allowed
    /// <returns>The subscription data received from the server.</returns>
    /// <exception cref="CredentialsRequiredException"></exception>
    /// Thrown when the server returns 449 to the subscription request and 
    /// <paramref name="allowCredUi"/> is set to <b>false</b>
    /// <exception cref="WebException"></exception>
    /// Thrown when the server details are invalid or can't be resolved
    /// <exception cref="ConnectionFailedException"></exception>
    /// Thrown when the server may be resolved to an address.
    /// <exception cref="SubscriptionUpdateException"></exception>
    /// Thrown when there was a general failure to subscribe
    ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData subscriptionData, bool allowCredUi);

    /// <summary>
    /// The the local display order to the given resource.
    /// </summary>
    /// <param name="resource"></param>
    /// <param name="allowCredUi"></param>
    void SetDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi);

    /// <summary>
    /// Unsubscribes from the requested <paramref name="resource"/>.
    /// </summary>
    /// <param name="resource"></param>
    /// Resource to unsubscribe from
    /// <param name="allowCredUi"></param>
    /// Whether or not credential prompting is allowed
    void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi);

    #endregion Methods 
  }
}
