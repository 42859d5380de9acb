// Stands in for Microsoft.WindowsAPICodePack.Taskbar's jump list (the taskbar's right-click list of the program) and
// Shell's IconReference. There is no taskbar here: Refresh writes the list as text lines, one "category<TAB>name<TAB>
// path<TAB>arguments<TAB>icon" per link, to %TEMP%/JumpLists/<program>.jumplist.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.WindowsAPICodePack.Shell;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public struct IconReference
    {
        public IconReference(string moduleName, int resourceId)
        {
            if (string.IsNullOrEmpty(moduleName))
            {
                throw new ArgumentNullException(nameof(moduleName));
            }
            ModuleName = moduleName;
            ResourceId = resourceId;
        }

        public string ModuleName { get; set; }
        public int ResourceId { get; set; }
    }
}

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class JumpList
    {
        private readonly List<JumpListCustomCategory> categories = new List<JumpListCustomCategory>();

        public static JumpList CreateJumpList()
        {
            return new JumpList();
        }

        public void AddCustomCategories(params JumpListCustomCategory[] customCategories)
        {
            categories.AddRange(customCategories.Where(c => c != null));
        }

        public void Refresh()
        {
            string folder = Path.Combine(Path.GetTempPath(), "JumpLists");
            Directory.CreateDirectory(folder);
            // Nothing reaches a taskbar, unlike the library, which hands the list to Windows; each
            // link becomes one line, with null fields written empty and the icon's ResourceId left
            // out.
            var lines = categories.SelectMany(c => c.Links.Select(l => string.Join("\t", c.Name, l.Title, l.Path, l.Arguments, l.IconReference?.ModuleName)));
            File.WriteAllLines(Path.Combine(folder, Process.GetCurrentProcess().ProcessName + ".jumplist"), lines);
        }
    }

    public class JumpListCustomCategory
    {
        internal readonly List<JumpListLink> Links = new List<JumpListLink>();

        public JumpListCustomCategory(string categoryName)
        {
            Name = categoryName;
        }

        public string Name { get; set; }

        public void AddJumpListItems(params JumpListLink[] items)
        {
            Links.AddRange(items);
        }
    }

    public class JumpListLink
    {
        public JumpListLink(string pathValue, string titleValue)
        {
            if (string.IsNullOrEmpty(pathValue) || string.IsNullOrEmpty(titleValue))
            {
                throw new ArgumentNullException(string.IsNullOrEmpty(pathValue) ? nameof(pathValue) : nameof(titleValue));
            }
            Path = pathValue;
            Title = titleValue;
        }

        public string Path { get; set; }
        public string Title { get; set; }
        public string Arguments { get; set; }
        public IconReference? IconReference { get; set; }
    }
}
