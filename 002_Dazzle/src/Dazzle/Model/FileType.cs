using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// A kind of file a resource opens: its name, description, launch parameters and extensions.
    /// </summary>
    public class FileType
    {
        public string Name { get; }
        public string Description { get; }
        public string Parameters { get; }
        public IList<FileExtension> Extensions { get; } = new List<FileExtension>();

        public FileType(string name, string description, string parameters)
        {
            Name = name;
            Description = description;
            Parameters = parameters;
        }
    }

    /// <summary>
    /// One file name extension of a FileType.
    /// </summary>
    public class FileExtension
    {
        public string Extension { get; }

        public FileExtension(string extension)
        {
            Extension = extension;
        }
    }
}
