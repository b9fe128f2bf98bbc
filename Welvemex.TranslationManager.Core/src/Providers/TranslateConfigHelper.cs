/*
 * Holds the translation settings as one XML tree, loaded lazily from ~/config/translations.config
 * on first access and cached in a static field that every caller shares. Readers fetch root
 * attributes, elements under the config element by slash-separated path, and per-provider add
 * entries under providers. Each getter falls back to its default when the tree, node or attribute
 * is absent. Writers change the cached tree in place and then call SaveConfig, which writes the
 * whole tree to disk under the lock and then raises the TranslationSettings.Saved event. Once a
 * tree is cached it is never reloaded, so later edits made directly to the file are not seen here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Welvemex.TranslationManager.Core.Extensions;
using Umbraco.Core;
using Umbraco.Core.Configuration;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core.Providers
{
    public class TranslateConfigHelper
    {
        /// <summary>
        /// Guards the lazy load and the file write; reads and edits of the cached tree happen
        /// outside it.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Assigned only by the XmlConfig getter and never cleared, so a loaded tree is reused for
        /// the rest of the process.
        /// </summary>
        private static XElement _config { get; set; }
        
        public static XElement XmlConfig
        {
            get
            {
                // The null check and load sit inside the lock so two first callers cannot both
                // read the file; the reference is returned after the lock is released.
                lock (_lock)
                {
                    if (_config == null)
                    {
                        _config = LoadConfig();
                    }
                }

                return _config;
            }
        }

        /// <summary>
        /// If the file is missing, this returns an in-memory default instead: a 180 check period,
        /// background check and auto translate on, and empty config and providers sections. If it
        /// cannot be read or parsed, this returns null, so no save overwrites it and the next access
        /// reads it again. Nothing is written to disk here.
        /// </summary>
        private static XElement LoadConfig()
        {
            string configPath = IOHelper.MapPath("~/config/translations.config");

            // now loads it up. 
            if(File.Exists(configPath))
            {
                try
                {
                    return XElement.Load(configPath);
                }
                catch(Exception ex)
                {
                    LogHelper.Warn<TranslateConfigHelper>("Error Reading settings: {0}", ()=> ex.Message);
                    return null;
                }
            }

            // Only this default tree is sure to carry these attributes; a file that exists but
            // lacks them falls back to each getter's own default.
            return new XElement("translations",
                new XAttribute("scheduleCheckPeriod", "180"),
                new XAttribute("backgroundCheck", "True"),
                new XAttribute("autoTranslate", "True"),
                new XElement("config"),
                new XElement("providers"));
        }

        /// <summary>
        /// Writes the cached _config, so it relies on the caller having already loaded a non-null
        /// tree.
        /// </summary>
        private static void SaveConfig()
        {
            lock (_lock)
            {
                string configPath = IOHelper.MapPath("~/config/translations.config");
                if (File.Exists(configPath) == false)
                {
                    _config.Save(configPath);
                }

                // save 
                _config.Save(configPath);
            }

            // The event is raised after the lock is released, so handlers run without holding it.
            TranslationSettings.fireSaved();

        }

        /// <summary>
        /// A provider with no entry in the file counts as active; if it has an entry, the active
        /// attribute is read with true as the default.
        /// </summary>
        public static bool IsProviderSetActive(string providerName)
        {
            var providerConfig = GetProvider(providerName);
            if (providerConfig == null) return true;
            return providerConfig.Attribute("active").ValueOrDefault(true);
        }

        /// <summary>
        /// Each of the three overloads reads a root attribute of the translations element, such as
        /// scheduleCheckPeriod. It returns defaultValue outright when no tree could be loaded;
        /// otherwise the attribute and the default go to ValueOrDefault.
        /// </summary>
        public static string GetCoreAttribSetting(string settingName, string defaultValue)
        {
            if (XmlConfig != null)
                return XmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);
            return defaultValue;
        }

        public static int GetCoreAttribSetting(string settingName, int defaultValue)
        {
            if (XmlConfig != null)
                return XmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);
            return defaultValue;
        }

        public static bool GetCoreAttribSetting(string settingName, bool defaultValue)
        {
            if (XmlConfig != null)
                return XmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// Changes the cached tree and then writes it to the file.
        /// </summary>
        public static bool SaveCoreAttribSetting(string name, object value)
        {
            // False tells the caller that nothing was stored.
            if (XmlConfig == null) return false;

            var attribute = XmlConfig.Attribute(name);
            if (attribute == null)
            {
                // value.ToString() stores the text form, so a bool is written as True or False.
                attribute = new XAttribute(name, value.ToString());
                XmlConfig.Add(attribute);
            }
            else
            {
                attribute.Value = value.ToString();
            }

            SaveConfig();
            return true;
        }

        /// <summary>
        /// name is a slash-separated path under config, so "a/b" reads the text of the b element
        /// inside a, which sits inside config.
        /// </summary>
        public static string GetCoreSetting(string name, string defaultValue)
        {
            var tree = GetNodeTree(name);
            if(tree != null)
            {
                return tree.ValueOrDefault(defaultValue);
            }

            return defaultValue;
        }

        public static bool GetCoreSetting(string name, bool defaultValue)
        {
            var tree = GetNodeTree(name);
            if (tree != null)
            {
                return tree.ValueOrDefault(defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Missing elements along the path are created, so saving "a/b" under an empty config adds
        /// an a element holding b with the value. It returns false when the tree has no config
        /// element, because GetNodeTree then returns null even with create on.
        /// </summary>
        public static bool SaveCoreSetting(string name, string value)
        {
            if (XmlConfig == null) return false;
            var tree = GetNodeTree(name, true);

            if (tree != null)
            {
                tree.Value = value;
                SaveConfig();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any elements created along the path exist only in the cached tree until some later save
        /// writes them to disk.
        /// </summary>
        public static XElement GetCoreSection(string name)
        {
            var settings = new Dictionary<string, string>();

            if (XmlConfig == null) return null;

            return GetNodeTree(name, true);
        }

        /// <summary>
        /// Walks down from config one path part at a time, taking the first child element with each
        /// name. Without create, the first missing part ends the walk with null. With create, that
        /// part and every deeper part are appended as new empty elements.
        /// </summary>
        private static XElement GetNodeTree(string tree, bool create = false)
        {
            if (XmlConfig == null || XmlConfig.Element("config") == null) return null;
            var parts = tree.ToDelimitedList("/");

            var node = XmlConfig.Element("config");

            // go through and find each part. 
            foreach (var part in parts)
            {
                if (node.Element(part) != null)
                {
                    node = node.Element(part);
                }
                else
                {
                    if (create == false) return null;

                    // build the new section. 
                    var newNode = new XElement(part);
                    node.Add(newNode);
                    node = newNode;
                }
            }

            return node;
        }

        public static string GetProviderSetting(string providerName, string key)
        {
            // A missing setting comes back as an empty string.
            return GetProviderSetting(providerName, key, String.Empty);
        }

        public static string GetProviderSetting(string providerName, string key, string defaultValue)
        {
            var providerNode = GetProvider(providerName);
            if (providerNode != null)
            {
                // Takes the first add element whose key attribute equals key exactly, case
                // included; later duplicates are ignored.
                var settingNode = providerNode.Elements("add").FirstOrDefault(x => x.Attribute("key") != null && x.Attribute("key").Value == key);
                if (settingNode != null)
                {
                    return settingNode.Attribute("value").ValueOrDefault(defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Uses the same lookup as the string overload; turning the value text into TValue is left
        /// to ValueOrDefault.
        /// </summary>
        public static TValue GetProviderSetting<TValue>(string providerName, string key, TValue defaultValue)
        {
            var providerNode = GetProvider(providerName);
            if (providerNode != null)
            {
                var settingNode = providerNode.Elements("add").FirstOrDefault(x => x.Attribute("key") != null && x.Attribute("key").Value == key);
                if (settingNode != null)
                {
                    return settingNode.Attribute("value").ValueOrDefault(defaultValue);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Add elements missing either attribute are skipped. A key that appears twice in the file
        /// makes Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static IDictionary<string,string> GetProviderSettings(string providerName)
        {
            var settings = new Dictionary<string, string>();

            var providerNode = GetProvider(providerName);
            if(providerNode != null)
            {
                foreach (var item in providerNode.Elements("add"))
                {
                    var key = item.Attribute("key");
                    var value = item.Attribute("value");
                    if(key != null && value != null)
                    {
                        settings.Add(key.Value, value.Value);
                    }
                }
            }

            return settings;
        }

        public static void SaveProviderSettings(string providerName, Dictionary<string,string> settings)
        {
            LogHelper.Debug<TranslateConfigHelper>("Save Provider Settings: {0} {1}", ()=> providerName, ()=> settings.Count() );

            // An empty dictionary returns early, so it leaves the provider's existing settings in
            // place.
            if (settings == null || settings.Any() == false) return;

            var providerNode = GetProvider(providerName);
            if(providerNode == null)
            {
                // A provider not yet in the file gets a new provider element, and a providers
                // section is created first if the tree has none.
                providerNode = new XElement("provider", new XAttribute("name", providerName));
                if (XmlConfig.Element("providers") == null) XmlConfig.Add(new XElement("providers"));
                XmlConfig.Element("providers").Add(providerNode);
            }

            if (providerNode != null)
            {
                // All child nodes are removed before the new add entries are written, so the
                // dictionary replaces the settings rather than merging with them. Attributes such
                // as name and active are kept.
                providerNode.RemoveNodes();
                foreach(var setting in settings)
                {
                    providerNode.Add(new XElement("add",
                        new XAttribute("key", setting.Key),
                        new XAttribute("value", setting.Value)));
                }
            }

            SaveConfig();

        }

        private static XElement GetProvider(string alias)
        {
            if (XmlConfig == null) return null;

            var allProviders = XmlConfig.Element("providers");
            if(allProviders != null)
            {
                // Providers are matched on the name attribute, case-sensitively, and the first
                // match wins.
                return allProviders.Elements("provider").FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == alias);
            }
            return null;
        }
    } 
}
