namespace Dazzle.AppMonitor
{
    // This file has the list of objects that we get the apps, desktops, files and actions from the Server from the JSON Response after an Enum Call is made.
    public class Recents
    {
        public string name { get; set; }
        public string id { get; set; }
        public string url { get; set; }
        public string iconUrl { get; set; }
        public string provider { get; set; }

        // The below method converts a Recent Json from which we extract an app to a RecentApps Object used for launching an app
        public RecentApps ConvertToRecentApps()
        {
            try
            {
                return new RecentApps
                {
                    id = id,
                    name = name,
                    url = url,
                    iconUrl = iconUrl
                };
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public RecentFiles ConvertToRecentFiles()
        {
            try
            {
                return new RecentFiles
                {
                    id = id,
                    name = name,
                    url = url,
                    iconUrl = iconUrl,
                    provider = provider
                };
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public RecentDesktops ConvertToRecentDesktops()
        {
            try
            {
                return new RecentDesktops
                {
                    id = id,
                    name = name,
                    url = url,
                    iconUrl = iconUrl
                };
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        public RecentActions ConvertToRecentActions()
        {
            try
            {
                return new RecentActions
                {
                    id = id,
                    name = name,
                    url = url,
                    iconUrl = iconUrl
                };
            }
            catch (System.Exception)
            {
                return null;
            }
        }
    }

    public class RecentApps : Recents
    {
    }

    public class RecentActions : Recents
    {
    }

    public class RecentDesktops : Recents
    {
    }

    public class RecentFiles : Recents
    {
    }


}
