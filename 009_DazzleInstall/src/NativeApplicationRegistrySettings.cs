/*
 * Stores and reads per-application records under the current user's registry hive, with one subkey
 * per resource id beneath a fixed root. AddNewApplication writes a record and returns its relative
 * path. For the same subkey, that path equals the RegistryKey that GenerateAppDataFromSubKey
 * derives. GetInstalledAppEntries walks each subkey of the root, optionally filtered by the type
 * held in the default value, and turns each one into InstalledAppData. RemoveResourceEntry deletes
 * one subkey with everything beneath it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Dazzle.Install
{
	public static class NativeApplicationRegistrySettings
	{
		/// <summary>
		/// Path relative to HKEY_CURRENT_USER; each application record is a direct subkey of it,
		/// named by resource id.
		/// </summary>
		private const string NATIVE_APP_REGISTRY_KEY = @"Software\Obrotro\Dazzle\Native";

		private const string VALUE_NAME_TARGET = "target";
		private const string VALUE_NAME_ICON = "icon";

		private const string STR_DisplayName = "DisplayName";
		private const string STR_CTX_DisplayName = "CTX_DisplayName";
		private const string STR_DisplayOrder = "DisplayOrder";
		private const string STR_LaunchString = "LaunchString";
		private const string STR_ShowOnDesktop = "ShowOnDesktop";
		private const string STR_ThumbPrint = "Thumbprint";


		/// <summary>
		/// Public so other code can write these fields, which AddNewApplication does not set; when
		/// they are absent, GenerateAppDataFromSubKey reads them back as null, false or 0.
		/// </summary>
		public const string STR_ResourceKey = "ResourceKey";
		public const string STR_LaunchPreference = "LaunchPreference";
		public const string STR_LeaseSupported = "LeaseSupported";
		public const string STR_LeaseType = "LeaseType";
		public const string STR_LeaseVersion = "LeaseVersion";


		public static string GetKeyFor(string resourceId)
		{
			// The relative path under HKCU, for example resource "abc" gives
			// Software\Obrotro\Dazzle\Native\abc.
			string key = NATIVE_APP_REGISTRY_KEY + @"\" + resourceId;
			return key;
		}


		/// <summary>
		/// Writes one record and returns its path relative to HKCU. Only customIconFile and
		/// launchString are optional; every other argument is written unconditionally.
		/// </summary>
		public static string AddNewApplication(string resourceId, string type, string target, string customIconFile, string displayName, string displayOrder, string launchString, string showOnDesktop, string thumbprint)
		{
			string key = GetKeyFor(resourceId);
			// CreateSubKey opens the key if it already exists, so a second call for the same id
			// overwrites values in place rather than starting from an empty key.
			using (var x = Registry.CurrentUser.CreateSubKey(key))
			{
				if (x == null) throw new Exception("Error creating new Native app key");

				// The unnamed default value holds the application type, which
				// GenerateAppDataFromSubKey compares with its appType filter.
				x.SetValue(null, type);
				x.SetValue(VALUE_NAME_TARGET, target);

				x.SetValue(STR_DisplayOrder, displayOrder);
				x.SetValue(STR_DisplayName, displayName);
				// The display name is stored again under a second value name, which is read back
				// into a separate InstalledAppData property.
				x.SetValue(STR_CTX_DisplayName, displayName);
				x.SetValue(STR_ShowOnDesktop, showOnDesktop);
				x.SetValue(STR_ThumbPrint, thumbprint);
				// When null, nothing is written, so an icon or launch string left by an earlier
				// write for the same id stays in place.
				if (customIconFile != null)
				{
					x.SetValue(VALUE_NAME_ICON, customIconFile);
				}
				if (launchString != null)
				{
					x.SetValue(STR_LaunchString, launchString);
				}

				return key;
			}
		}

		/// <summary>
		/// Returns false when the root key does not exist or when the delete throws for any reason;
		/// the exception is logged, not propagated.
		/// </summary>
		public static bool RemoveResourceEntry(string resourceId)
		{
			using (var nativeAppKey = OpenNativeAppKeyForWrite())
			{
				if (nativeAppKey != null)
				{
					try
					{
						nativeAppKey.DeleteSubKeyTree(resourceId);

						return true;
					}
					catch (Exception e)
					{
						Logger.Tracer.G2M.UninterestingError(e, "Deleting Sub Key");
						return false;
					}
				}
			}
			return false;
		}

		public static IEnumerable<InstalledAppData> GetInstalledAppEntries()
		{
			return GetInstalledAppEntries(null);
		}

		/// <summary>
		/// Lazy iterator: the root key stays open until enumeration ends or the enumerator is
		/// disposed, and each subkey closes once the caller moves past its entry. A null appType
		/// yields every record.
		/// </summary>
		public static IEnumerable<InstalledAppData> GetInstalledAppEntries(string appType)
		{
			using (var nativeAppKey = OpenNativeAppKeyForRead())
			{
				if (nativeAppKey == null)
				{
					yield break;
				}

				foreach (var name in nativeAppKey.GetSubKeyNames())
				{
					using (var subKey = nativeAppKey.OpenSubKey(name))
					{
						var appData = GenerateAppDataFromSubKey(subKey, appType);
						if (appData != null)
						{
							yield return appData;
						}
					}
				}
			}
		}

		private static RegistryKey OpenNativeAppKeyForWrite()
		{
			return OpenNativeAppKeyForRead(true);
		}

		private static RegistryKey OpenNativeAppKeyForRead()
		{
			return OpenNativeAppKeyForRead(false);
		}

		private static RegistryKey OpenNativeAppKeyForRead(bool openForWrite)
		{
			return Registry.CurrentUser.OpenSubKey(NATIVE_APP_REGISTRY_KEY, openForWrite);
		}

		/// <summary>
		/// With a non-null appType, the default value must equal it exactly (ordinal,
		/// case-sensitive), otherwise null is returned and the caller skips the record.
		/// </summary>
		public static InstalledAppData GenerateAppDataFromSubKey(RegistryKey key, string appType)
		{
			var keyAppType = key.GetValue(null) as string;
			if ((appType != null) && (keyAppType != appType))
			{
				return null;
			}

			// A missing LeaseVersion reads as "0". Text that fails to parse leaves 0, because
			// TryParse zeroes its output on failure. With the invariant culture, "1.5" gives 1.5
			// whatever the machine's decimal separator.
			double leaseVersion = 0;
			double.TryParse((string)key.GetValue(STR_LeaseVersion, "0"), NumberStyles.Number, CultureInfo.InvariantCulture, out leaseVersion);

			// RegistryKey drops the 17-character hive name plus its backslash from the full key
			// name, which yields the same relative path GetKeyFor builds. Convert.ToBoolean gives
			// false for a missing value. InstalledFiles holds the target, the target plus
			// ".config", and the icon; entries may be null, and the second entry is just ".config"
			// when there is no target.
			return new InstalledAppData
			{
				ObrotroId = Utils.SubStringAfterLast(key.Name, '\\'),
				Description = "",
				DisplayName = GetValue(key, STR_DisplayName),
				GALRETIA_DisplayName = GetValue(key, STR_CTX_DisplayName),
				ShortcutTarget = GetShortcutTarget(key),
				DisplayOrder = GetValue(key, STR_DisplayOrder),
				RegistryKey = key.Name.Substring(Registry.CurrentUser.Name.Length + 1),
				LaunchCommandLine = GetValue(key, STR_LaunchString),
				ShowOnDesktop = Convert.ToBoolean(GetValue(key, STR_ShowOnDesktop)),
				Thumbprint = GetValue(key, STR_ThumbPrint),
				InstalledFiles = new string[] 
				{
					GetShortcutTarget(key),
					GetShortcutTarget(key) + ".config",
					GetIcon(key)
				},
				ResourceKey = GetValue(key, STR_ResourceKey),
				LaunchPreference = GetValue(key, STR_LaunchPreference),
				LeaseSupported = Convert.ToBoolean(GetValue(key, STR_LeaseSupported)),
				LeaseType = GetValue(key, STR_LeaseType),
				LeaseVersion = leaseVersion,
			};
		}

		private static string GetIcon(RegistryKey key)
		{
			return key.GetValue(VALUE_NAME_ICON) as string;
		}

		private static string GetShortcutTarget(RegistryKey key)
		{
			return key.GetValue(VALUE_NAME_TARGET) as string;
		}

		private static string GetValue(RegistryKey key, string name)
		{
			return key.GetValue(name) as string;
		}
	}
}
