/*
 * Folds a sequence of inputs into one running integer: objects by the hash code of their ToString
 * text (nulls are skipped), resources as five fields in a fixed order; ToHashString returns the
 * total as decimal text.
 */
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Accumulates a rolling hash over values and resources.
    /// </summary>
    internal class HashBuilder
    {
        private int hashCode;

        public void Update(int c)
        {
            // Shift left by 7, add the input, then keep the remainder: from 0, adding 5 then 3
            // gives 5, then 5*128+3 = 643.
            hashCode = ((hashCode << 7) + c) % 99999989;
        }

        public void Update(object o)
        {
            if (o != null)
            {
                string text = o.ToString();
                Update(text.GetHashCode());
            }
        }

        public void Update(Resource r)
        {
            if (r != null)
            {
                Update((object)r.IdWithinFarm);
                Update((object)r.BaseImageUrl);
                Update((object)((ResourceBase)r).ServerSideDisplayOrder);
                Update((int)((ResourceBase)r).ServerState);
                Update((object)((ResourceBase)r).Keywords);
            }
        }

        public string ToHashString()
        {
            return hashCode.ToString();
        }
    }
}
