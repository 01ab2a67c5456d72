/*
 * Extension methods that read and write string, boolean and key/value list settings on a
 * System.Configuration Configuration object. Plain settings live in the appSettings section. Lists
 * are stored as a named section whose raw XML holds add elements with key and value attributes;
 * SetKeyValuePairSection writes that XML and GetKeyValuePairSection parses it back. The changes
 * are made on the in-memory Configuration object.
 */
using System;
using System.Xml;
using System.Linq;
using System.Configuration;
using System.Collections.Generic;

namespace ADToBelterenSync.API.Configurations
{
    public static class ConfigurationExtensions
    {
        /// <summary>
        /// Returns null when the configuration itself is null or the key is absent, so callers can
        /// apply ?? fallbacks.
        /// </summary>
        public static string GetSetting(this Configuration configuration, string key) =>
            configuration?.AppSettings.Settings[key] == null ? null :
                configuration.AppSettings.Settings[key].Value;

        /// <summary>
        /// Adds the key when it is absent and otherwise overwrites its value, so repeated calls
        /// never create duplicate entries.
        /// </summary>
        public static void SetSetting(this Configuration configuration, string key, string value)
        {
            if (configuration.AppSettings.Settings[key] == null)
                configuration.AppSettings.Settings.Add(key, value);
            else
                configuration.AppSettings.Settings[key].Value = value;
        }

        public static bool GetBoolSetting(this Configuration configuration, string key)
        {
            var value = configuration.GetSetting(key);
            // Only the exact lowercase string "true" counts as true; "True", "1" or a missing key
            // all give false.
            return value == "true";
        }

        public static void SetBoolSetting(this Configuration configuration, string key, bool value)
        {
            configuration.SetSetting(key, value ? "true" : "false");
        }

        public static void SetKeyValuePairSection(this Configuration configuration, string sectionName, IEnumerable<KeyValuePair<string, string>> keyValuePairs)
        {
            var configSection = configuration.GetSection(sectionName);
            // When the section does not exist yet, an AppSettingsSection is registered under that
            // name so the raw XML below has a section to hold it.
            if (configSection == null)
            {
                var section = new AppSettingsSection();
                configuration.Sections.Add(sectionName, section);
                configSection = section;
            }

            var rawXml = $"<{sectionName}>\r\n";
            // Each pair becomes one add element with an escaped key and value; for example,
            // ("A&B", "x") gives <add key="A&amp;B" value="x"/>. An empty sequence leaves only the
            // opening and closing tags.
            rawXml = keyValuePairs.Aggregate(rawXml, (current, pair) =>
                current + $"    <add key=\"{GetEncoded(pair.Key)}\" value=\"{GetEncoded(pair.Value)}\"/>\r\n");
            rawXml += $"  </{sectionName}>";

            configSection.SectionInformation.SetRawXml(rawXml);
        }

        private static string GetEncoded(string value) => System.Security.SecurityElement.Escape(value);

        public static IList<KeyValuePair<string, string>> GetKeyValuePairSection(this Configuration configuration, string sectionName)
        {
            var groups = new List<KeyValuePair<string, string>>();
            var section = configuration.GetSection(sectionName);
            if (section == null)
                return groups;

            // A declared section with no content gives null raw XML, which is treated like a
            // missing section and returns an empty list.
            var xml = section.SectionInformation.GetRawXml();
            if (xml == null)
                return groups;

            var doc = new XmlDocument();
            doc.Load(new System.IO.StringReader(xml));

            // NameValueSectionHandler turns the add elements into a NameValueCollection indexed by
            // their key attribute.
            var nvc = new NameValueSectionHandler().Create(null, null, doc.DocumentElement) as System.Collections.Specialized.NameValueCollection;
            if (nvc == null) return groups;

            for (int i = 0; i < nvc.Count; i++)
            {
                var key = nvc.GetKey(i);
                // Only the first value of a key is kept, and a key with no values gets an empty
                // string.
                var values = nvc.GetValues(key); // get all values for this key
                var value = (values != null && values.Length > 0) ? values[0] : "";
                groups.Add(new KeyValuePair<string, string>(key, value));
            }

            return groups;
        }
    }
}
