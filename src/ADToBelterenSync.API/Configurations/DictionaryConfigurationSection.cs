/*
 * Section handler that turns a config section's child elements into a Dictionary that maps each
 * key attribute to its value attribute.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace ADToBelterenSync.API.Configurations
{
    public class DictionaryConfigurationSection : DictionarySectionHandler
    {
        public override object Create(object parent, object configContext, XmlNode section)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (XmlElement childNode in section.ChildNodes.OfType<XmlElement>())
            {
                var key = childNode.GetAttribute("key");
                // Elements without a key attribute are skipped, and a repeated key makes
                // Dictionary.Add throw ArgumentException. A missing value attribute becomes an
                // empty string.
                if (!string.IsNullOrEmpty(key))
                {
                    var value = childNode.GetAttribute("value");
                    dictionary.Add(key, value);
                }
            }
            return dictionary;
        }
    }
}
