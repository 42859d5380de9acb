using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// Named value lists a store keeps with a subscription; setting a name again replaces its list.
    /// </summary>
    public class SubscriptionData : ISubscriptionData
    {
        private readonly Dictionary<string, IEnumerable<string>> _items = new Dictionary<string, IEnumerable<string>>();

        public IEnumerable<KeyValuePair<string, IEnumerable<string>>> Items
        {
            get { return _items; }
        }

        public void SetList(string key, IEnumerable<string> values)
        {
            _items[key] = values;
        }
    }
}
