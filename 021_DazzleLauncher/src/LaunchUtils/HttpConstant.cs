namespace Dazzle.DeliveryServicesClient.LaunchUtils
{
    /// <summary>
    /// Header names of store requests.
    /// </summary>
    public static class HttpConstant
    {
        public const string transactionId = "Obrotro-TransactionId";
    }
}
