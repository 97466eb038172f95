// Stand-in for IIS's provider of System.DirectoryServices, which only Windows with IIS has.
// It reads the IIS 6 metabase file (MetaBase.xml) that the METABASE environment variable names:
// each key is an element named by its key type, with a Location attribute and its properties as
// attributes. Only the members that vdf calls are here.
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace System.DirectoryServices
{
    public class DirectoryEntry
    {
        private readonly XmlElement key;

        public DirectoryEntry(string path)
        {
            // IIS://localhost/W3SVC/1/Root is the key /LM/W3SVC/1/Root
            XmlDocument metabase = new XmlDocument();
            metabase.Load(Environment.GetEnvironmentVariable("METABASE"));
            string location = "/LM" + path.Substring(path.IndexOf('/', "IIS://".Length));
            key = Keys(metabase).First(k => string.Equals(k.GetAttribute("Location"), location, StringComparison.OrdinalIgnoreCase));
        }

        private DirectoryEntry(XmlElement key)
        {
            this.key = key;
        }

        public string Name
        {
            get { return Location.Substring(Location.LastIndexOf('/') + 1); }
        }

        public IEnumerable<DirectoryEntry> Children
        {
            get
            {
                string parent = Location + "/";
                return from k in Keys(key.OwnerDocument)
                       let location = k.GetAttribute("Location")
                       where location.StartsWith(parent, StringComparison.OrdinalIgnoreCase) && location.IndexOf('/', parent.Length) < 0
                       select new DirectoryEntry(k);
            }
        }

        public PropertyCollection Properties
        {
            get { return new PropertyCollection(key); }
        }

        private string Location
        {
            get { return key.GetAttribute("Location"); }
        }

        private static IEnumerable<XmlElement> Keys(XmlDocument metabase)
        {
            return metabase.SelectNodes("//*[@Location]").Cast<XmlElement>();
        }
    }

    public class PropertyCollection
    {
        private readonly XmlElement key;

        internal PropertyCollection(XmlElement key)
        {
            this.key = key;
        }

        // KeyType is the key's element name; any other property is the attribute of that name.
        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                if (string.Equals(propertyName, "KeyType", StringComparison.OrdinalIgnoreCase))
                    return new PropertyValueCollection(key.LocalName);
                XmlAttribute attribute = key.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => string.Equals(a.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                return new PropertyValueCollection(attribute == null ? null : attribute.Value);
            }
        }
    }

    public class PropertyValueCollection
    {
        internal PropertyValueCollection(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
