/*
 * Creates, reads, writes, renames and deletes program ids kept as keys under SOFTWARE\classes in
 * the current user's registry. CreateNew reserves a numbered key and returns an instance; the
 * caller then sets the properties and calls Save, which writes the name, AppId, InfoTip,
 * DefaultIcon and shell\open\command values. Load reads the same values back. Rename copies a key
 * under a new name with Load and Save, then deletes the old one; MarkDisabled and MarkEnabled
 * rename by adding or removing the Disabled. prefix.
 */
using System;
using Dazzle;
using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle.Install
{
    // Represents a ProgId and holds
    // Values that are stored in the registry
    // under that prog id

    // ProgId are registered only in HCCU so we should specify
    // the location in HKCU.
    public class ProgId
    {
        /// <summary>
        /// The loop in CreateNew stops below this value, so the suffixes run from 1 to 99998.
        /// </summary>
        const int LIMIT = 99999;
        const string DisabledPrefix = "Disabled.";

        public string Id { get; private set; }
        ProgId(string Id)
        {
            this.Id = Id;
        }

        public static ProgId CreateNew(string baseProgIdName)
        {
            using (var SoftwareClasses = Env.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\classes", true))
            {
                // Tries base.1, base.2 and so on, and takes the first name without a subkey.
                // Example: if MyApp.1 and MyApp.2 exist, MyApp.3 is created.
                for (int i = 1; i < LIMIT; i++)
                {
                    string Id = GenerateId(baseProgIdName, i);
                    if (!SoftwareClasses.HasSubKey(Id))
                    {
                        // The new key only reserves the name, so it is disposed at once.
                        using ( SoftwareClasses.CreateSubKey(Id) )
                            return new ProgId(Id);
                    }
                }
            }
            // Reached only when every suffix below LIMIT is already taken.
            throw new Exception("Unable to find an available name for a new ProgId");
        }

        static string GenerateId(string baseProgIdName, int count)
        {
            return baseProgIdName + "." + count.ToString();
        }

        public void Save()
        {
            // Save needs the key to exist already, as created by CreateNew or Rename.
            using (var progidKey = Env.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\classes\" + Id, true))
            {
                // FriendlyName is written twice, as FriendlyTypeName and as the key's default
                // value. Load reads it from the default value.
                progidKey.SetValue("FriendlyTypeName", FriendlyName);
                progidKey.SetValue("", FriendlyName);
                progidKey.SetOrDeleteValue("AppId", AppId);
                progidKey.SetOrDeleteValue("InfoTip", InfoTip);

                // A null Icon removes any DefaultIcon subkey, so an earlier icon does not stay.
                if (Icon == null)
                {
                    if (progidKey.HasSubKey("DefaultIcon"))
                        progidKey.DeleteSubKey("DefaultIcon");
                }
                else
                {
                    using ( var icon = progidKey.CreateSubKey("DefaultIcon") )
                    {
                        icon.SetValue("", Icon);
                    }
                }

                // The open command is written from Target, which SetTarget or Load fills in.
                using (var open = progidKey.CreateSubKey(@"shell\open\command"))
                {
                    open.SetValue("", Target);
                }
            }
        }
        /// <returns>True when the ProgId exists and all the properties were loaded</returns>
        public bool Load()
        {
            using (var progidKey = Env.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\classes\" + Id, false))
            {
                if (progidKey == null)
                    return false;//Program Id was not found

                FriendlyName = (string)progidKey.GetValue("");
                AppId = (string)progidKey.GetValue("AppId");
                InfoTip = (string)progidKey.GetValue("InfoTip");
                if (progidKey.HasSubKey("DefaultIcon"))
                {
                    using (var iconKey = progidKey.OpenSubKey(@"DefaultIcon"))
                    {
                        Icon = (string)iconKey.GetValue("");
                    }
                }
                else
                    Icon = null;

                using (var openCmd = progidKey.OpenSubKey(@"shell\open\command"))
                {
                    if (openCmd != null)
                    {
                        Target = (string)openCmd.GetValue("");
                    }
                }
            }
            return true;
        }

        public string AppId { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Description of the PROGID.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Value of the Default value. This is what is shown
        /// to the user
        /// </summary>
        public string FriendlyName { get; set; }
        public string InfoTip { get; set; }
        public string Target { get; private set; }
        public void SetTarget(string exePath, string Parameters)
        {
            // Empty or null parameters default to a quoted %1, the shell placeholder for the
            // opened file's path. Example: exePath C:\App\a.exe with no parameters gives the path,
            // quoted if it is not already, then "%1".
            if ( Parameters == null || Parameters == "" ) Parameters = @"""%1""";
            Target = Utils.QuoteStringIfUnquoted(exePath) + " " + Parameters;
        }


        /// <summary>
        /// Deletes the progid if it exists.
        /// </summary>
        internal static void Delete(string progIdName)
        {
            using (var softwareClasses = Env.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\classes\", true))
            {
                // Deleting a program id that does not exist does nothing.
                if ( softwareClasses != null && softwareClasses.HasSubKey(progIdName) )
                    softwareClasses.DeleteSubKeyTree(progIdName);
            }
        }

        internal static void DeleteDisabled(string progIdName)
        {
            Delete(DisabledPrefix + progIdName);
        }
        internal static void MarkDisabled(string progidName)
        {
            Rename(progidName, DisabledPrefix + progidName);
        }
        internal static void MarkEnabled(string progidName)
        {
            Rename(DisabledPrefix+progidName, progidName);
        }

        /// <summary>
        /// Renames the progid and deletes the old key.
        /// </summary>
        internal static bool Rename(string progidName, string progidNewName)
        {
            try
            {
                // Loads the old key into a new instance, creates the new key and switches Id so
                // Save writes there, then deletes the old tree. Any exception returns false, even
                // if the new key was already created.
                ProgId progId = new ProgId(progidName);
                if (progId.Load())
                {
                    using (Env.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\classes\" + progidNewName))
                    {
                        progId.Id = progidNewName;
                    }
                    progId.Save();
                    Delete(progidName);
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
