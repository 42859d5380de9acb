/*
 * Fills in the names and descriptions of the shared update channels from the panel's texts, once,
 * before AutoUpdate is first used, so any code reading those channels afterwards sees them named.
 */
using UpdaterServiceUtility.Models;

namespace PrefPanel
{
    public partial class AutoUpdate
    {
        /// <summary>
        /// The update channels 1-4 take their names and descriptions from the panel's texts (Prod, EAR, Alpha, Canary).
        /// </summary>
        static AutoUpdate()
        {
            // Rows follow channel Id order: row 0 is Id 1, row 3 is Id 4.
            string[,] texts =
            {
                { Properties.Resources.ChannelProd, Properties.Resources.ChannelProdDescription },
                { Properties.Resources.ChannelEAR, Properties.Resources.ChannelEARDescription },
                { Properties.Resources.ChannelAlpha, Properties.Resources.ChannelAlphaDescription },
                { Properties.Resources.ChannelCanary, Properties.Resources.ChannelCanaryDescription }
            };
            foreach (AutoUpdateChannel channel in AutoUpdateChannelingConfig.channels)
            {
                // Id 3, for example, reads row 2: column 0 holds its name and column 1 its
                // description.
                channel.Name = texts[channel.Id - 1, 0];
                channel.Description = texts[channel.Id - 1, 1];
            }
        }
    }
}
