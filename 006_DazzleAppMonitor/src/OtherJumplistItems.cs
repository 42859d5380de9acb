/*
 * Copies an item's name into a new EdgeInspect, a subclass that adds no members of its own; if
 * construction throws, it logs a trace and returns null.
 */
using System;
using Dazzle.Logger;

namespace Dazzle.AppMonitor
{
    public class OtherJumplistItems
    {
        public string name { get; set; }

        public EdgeInspect ConvertToEdgeInspect()
        {
            try
            {
                return new EdgeInspect
                {
                    name = name
                };
            }
            catch (Exception e)
            {
                Tracer.Jumplist.Trace("Failed to covert the EdgeInspect JSON. Returning null: " + e.Message);
                return null;
            }
        }
    }

    public class EdgeInspect : OtherJumplistItems
    {

    }
}
