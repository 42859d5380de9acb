using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// Named value lists a store keeps with a subscription.
    /// </summary>
    public interface ISubscriptionData
    {
        IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items { get; }
    }
}
