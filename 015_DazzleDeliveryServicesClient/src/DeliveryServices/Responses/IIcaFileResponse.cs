namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// OK is 0 and is therefore the default; with Retry, the RetryTime, RetryUri and RetryReason
    /// properties are the ones to read.
    /// </summary>
    public enum IcaLaunchResponseStatus
    {
        OK,
        Retry,
        Failed,
    }

    /// <summary>
    /// Response to an ICA file request; IcaFile is read when LaunchStatus is OK.
    /// </summary>
    public interface IIcaFileResponse : IProcessedResponse
    {
        // the status of the call to get the ica file.
        IcaLaunchResponseStatus LaunchStatus { get; }

        // the actual ICA file.
        string IcaFile { get; }

        // the suggested retry time if the call said retry.
        System.DateTime RetryTime { get; }

        // the suggested retry URI if the call said retry.
        System.Uri RetryUri { get; }

        // the suggested retry-reason if the call said retry.
        string RetryReason { get; }
    }
}
