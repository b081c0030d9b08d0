// Stand-in for Outlook's hidden storage items (Microsoft.Office.Interop.Outlook: NameSpace,
// MAPIFolder.GetStorage, StorageItem, UserProperties). Each storage identifier is one XML file in
// the stand-in's profile folder: the environment variable O2J_OUTLOOK_PROFILE, else
// ~/.outlook-standin. GetStorage reads the file, Save writes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderInbox }
    public enum OlStorageIdentifierType { olIdentifyByMessageClass }
    public enum OlUserPropertyType { olText }

    public class NameSpace
    {
        internal NameSpace()
        {
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return new MAPIFolder();
        }
    }

    public class MAPIFolder
    {
        internal MAPIFolder()
        {
        }

        /// <summary>
        /// The identifier type is ignored, and the item is a file instead of a hidden item in the
        /// inbox. As in Outlook, an identifier with nothing stored gives an empty item that
        /// persists only after Save.
        /// </summary>
        public StorageItem GetStorage(string StorageIdentifier, OlStorageIdentifierType StorageIdentifierType)
        {
            string profile = Environment.GetEnvironmentVariable("O2J_OUTLOOK_PROFILE");
            if (string.IsNullOrEmpty(profile))
            {
                profile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".outlook-standin");
            }
            string name = string.Concat(StorageIdentifier.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return new StorageItem(Path.Combine(profile, name + ".xml"));
        }
    }

    public class StorageItem
    {
        private readonly string file;

        internal StorageItem(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (XElement property in XDocument.Load(file).Root.Elements("property"))
                {
                    UserProperties.Add((string)property.Attribute("name"), OlUserPropertyType.olText).Value = (string)property.Attribute("value");
                }
            }
        }

        public UserProperties UserProperties { get; } = new UserProperties();

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Values are attributes, which keep line breaks as they are.
            new XElement("storage", UserProperties.items.Select(p => new XElement("property",
                new XAttribute("name", p.Name), new XAttribute("value", Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? "")))).Save(file);
        }
    }

    public class UserProperties
    {
        internal readonly List<UserProperty> items = new List<UserProperty>();

        internal UserProperties()
        {
        }

        /// <summary>The property of that name, or null.</summary>
        public UserProperty Find(string Name)
        {
            return items.FirstOrDefault(p => p.Name == Name);
        }

        public UserProperty Add(string Name, OlUserPropertyType Type)
        {
            UserProperty property = new UserProperty(Name);
            items.Add(property);
            return property;
        }
    }

    public class UserProperty
    {
        internal UserProperty(string name)
        {
            Name = name;
        }

        internal string Name { get; }
        public object Value { get; set; } = "";
    }
}
