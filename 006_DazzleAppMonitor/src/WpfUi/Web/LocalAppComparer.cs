/*
 * Treats two LocalApp values as equal when Name, TargetPath and Arguments all match ignoring case,
 * so hashing collections can deduplicate apps.
 */
using System;
using System.Collections.Generic;

namespace Dazzle.AppMonitor.WpfUi.Web
{
	public class LocalAppComparer : IEqualityComparer<LocalApp>
    {
        public bool Equals(LocalApp x, LocalApp y)
        {
            if (x == null && y ==null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            if (String.Equals(x.Name, y.Name, System.StringComparison.OrdinalIgnoreCase) &&
                String.Equals(x.TargetPath, y.TargetPath, System.StringComparison.OrdinalIgnoreCase) &&
                String.Equals(x.Arguments, y.Arguments, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetHashCode(LocalApp obj)
        {
            if (obj != null)
            {
                // Lowercasing matches the ignore-case comparison in Equals, so equal apps hash
                // alike; for example, "Notepad" and "NOTEPAD" both contribute "notepad" to the
                // key.
                string key = obj.Name.ToLower() + obj.TargetPath.ToLower() + obj.Arguments.ToLower();
                return (key.GetHashCode());
            }
            else
            {
                // A null app hashes to 0, which is consistent with two nulls being equal.
                return 0;
            }
        }
    }
}
