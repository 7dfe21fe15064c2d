/*
 * Keeps one form's key/value settings in memory and mirrors them to an XML file. The constructor
 * reads the file once into a dictionary. After that, reads come only from memory, and each change
 * rewrites the whole file from the dictionary. A missing or unloadable file gives an empty set,
 * which the next save overwrites.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MjLib
{
    /// <summary>Settings of one form on this computer, in an XML file (&lt;config&gt;&lt;item key="" value=""/&gt;).</summary>
    public class XmlConfig : IConfigManager
    {
        readonly string m_path;
        readonly Dictionary<string, string> m_items = new Dictionary<string, string>();

        public XmlConfig(string path)
        {
            m_path = path;
            try
            {
                // When keys repeat, a later item replaces an earlier one; a missing key or value
                // attribute reads as "".
                if (File.Exists(path))
                    foreach (XElement e in XDocument.Load(path).Root.Elements("item"))
                        m_items[(string)e.Attribute("key") ?? ""] = (string)e.Attribute("value") ?? "";
            }
            catch (Exception) { m_items.Clear(); }   // an unreadable file starts empty
        }

        /// <summary>The form name: the file's name without its extension.</summary>
        public string GetID() => Path.GetFileNameWithoutExtension(m_path);

        public string GetValue(string key, string defaultValue)
        {
            string v;
            return m_items.TryGetValue(key, out v) ? v : defaultValue;
        }

        public bool SetValue(string key, string value)
        {
            // The value stays in memory even when Save returns false, so later reads still see it.
            m_items[key] = value ?? "";
            return Save();
        }

        public void DeleteKey(string key)
        {
            // Saves only when the key existed, so deleting an unknown key leaves the file as it
            // was.
            if (m_items.Remove(key)) Save();
        }

        bool Save()
        {
            try
            {
                // Writes every item in the dictionary's order, replacing the file's previous
                // content.
                new XDocument(new XElement("config", m_items.Select(p => new XElement("item", new XAttribute("key", p.Key), new XAttribute("value", p.Value))))).Save(m_path);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
