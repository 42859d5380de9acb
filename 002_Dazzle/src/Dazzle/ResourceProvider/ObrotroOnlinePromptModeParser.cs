/*
 * Turns the values of the ObrotroOnlinePromptMode description property into an enum value, reading
 * only the first value.
 */
using Dazzle.Logger;
using Dazzle.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.ResourceProvider
{
    public static class ObrotroOnlinePromptModeParser
    {
        public const string OBROTRO_ONLINE_PROMPT_MODE_PROPERTY_KEY = "ObrotroOnlinePromptMode";

        public static ObrotroOnlinePromptMode? ParseFromDescriptionFieldProperty(
            IEnumerable<String> values,
            TraceModule trace
        )
        {
            // Null or empty input, and any text other than "None", "FreeTrial" or "Corporate"
            // (matched case-sensitively), yield null, so the property counts as not specified;
            // unknown text is also traced as an error.
            if (values != null && values.Any())
            {
                string value = values.First();
                switch (value)
                {
                    case "None": return ObrotroOnlinePromptMode.PromptModeNone;
                    case "FreeTrial": return ObrotroOnlinePromptMode.AccountTypeFreeTrial;
                    case "Corporate": return ObrotroOnlinePromptMode.AccountTypeCorporate;
                    default: 
                        trace.Error("GoToMeetingPrompt property has an undefined value ({0}). It will be treated as not specified.", value);
                        break;
                }
            }
            return null;
        }
    }
}
