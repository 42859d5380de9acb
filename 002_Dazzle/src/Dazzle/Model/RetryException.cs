using System;

namespace Dazzle.Model
{
    /// <summary>
    /// The store asked for a launch request to be made again later: with this key, after this span,
    /// for this reason ("powering-on", "awaiting-registration").
    /// </summary>
    public class RetryException : Exception
    {
        public string retryKey;
        public TimeSpan retrySpan;
        public string retryReason;
    }
}
