using System;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// The details of a resource that are fetched separately from its listing: icons by size.
    /// </summary>
    [Flags]
    public enum Details
    {
        Icon16 = 0x1,
        Icon32 = 0x2,
        Icon48 = 0x4,
        Icon256 = 0x8,
        AllIcons = Icon16 | Icon32 | Icon48 | Icon256,
        /// <summary>The store's single icon of the old kind, from which the 32 size can be made.</summary>
        LegacyIcon = 0x10,
        _AllPossibleValues = AllIcons | LegacyIcon
    }
}
