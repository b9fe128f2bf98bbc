using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Umbraco.Core;
using Umbraco.Core.IO;

namespace Welvemex.TranslationManager.Core.Configuration
{
    /// <summary>
    /// Reads and writes ~/config/translations.config as one cached XElement.
    /// </summary>
    public class TranslationManagerConfig
    {
        /// <summary>
        /// Guards the file write and the loading of the cached tree, not edits to the tree.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Main Xml config data cached
        /// </summary>
        private XElement _config { get; set; }

        /// <summary>
        /// Main XML configuration for translation manager
        /// </summary>
        public XElement xmlConfig
        {
            // Loaded lazily on first access and never reloaded once read, so edits made to the
            // file afterwards are not seen.
            get
            {
                lock(_lock)
                {
                    if(_config == null)
                    {
                        _config = LoadConfig();
                    }
                }
                return _config;
            }
        }

        /// <summary>
        /// Load the config form disc - or poulate with a 'blank' config object.    
        /// </summary>
        /// <returns></returns>
        private XElement LoadConfig()
        {
            // Resolved against the site root through the Umbraco IO helper.
            var configPath = IOHelper.MapPath("~/config/translations.config");
            if(File.Exists(configPath))
            {
                try
                {
                    return XElement.Load(configPath);
                } catch
                {
                    // no config, so no save overwrites the file; the next access reads it again.
                    return null;
                }
            }

            // make a default one.
            return new XElement("translations", 
                new XAttribute("scheduleCheckPeriod", "180"),
                new XAttribute("backgroundCheck", "True"),
                new XAttribute("autoTranslate", "True"),
                new XElement("config"),
                new XElement("providers"));            
        }

        /// <summary>
        /// Save the config file back to disc.
        /// </summary>
        private void SaveConfig()
        {
            // Concurrent saves cannot interleave writes to the file.
            lock(_lock)
            {
                var configPath = IOHelper.MapPath("~/config/translations.config");

                if(!File.Exists(configPath))
                {
                    _config.Save(configPath);
                }

                _config.Save(configPath);                
            }
            // Fired outside the lock, after the write has finished.
            TranslationSettings.fireSaved(); 
        }


        #region core settings
        /// <summary>
        /// Save Core TranslationManager Setting.
        /// </summary>
        /// <param name="name">Setting name</param>
        /// <param name="value">Setting Value</param>
        /// <returns></returns>
        public bool SaveCoreSetting(string name, string value)
        {
            if (xmlConfig == null) return false;

            // Passing true creates any missing path elements before the value is set.
            var settingsXml = GetNodeTree(name, true);

            if(settingsXml != null)
            {
                settingsXml.Value = value;
                SaveConfig();
                return true;
            }

            return false;
        }
        #endregion

        #region provider settings

        /// <summary>
        /// Save Provider settings.
        /// </summary>
        /// <param name="providerName">provider Key</param>
        /// <param name="settings">settings to save</param>
        public void SaveProviderSettings(string providerName, Dictionary<string, string> settings)
        {
            // A null or empty dictionary leaves the file untouched, so it cannot be used to clear
            // a provider.
            if (settings != null && settings.Any())
            {
                var provider = GetProvider(providerName);

                if (provider == null)
                {
                    // An unknown provider gets a new entry under providers.
                    provider = new XElement("provider", new XAttribute("name", providerName));
                    if (xmlConfig.Element("providers") == null) xmlConfig.Add(new XElement("providers"));
                    xmlConfig.Element("providers").Add(provider);
                }

                if(provider != null)
                {
                    // Replaces every existing setting, so keys not in the dictionary are dropped.
                    provider.RemoveNodes();

                    foreach(var setting in settings)
                    {
                        provider.Add(
                            new XElement("add", 
                                new XAttribute("key", setting.Key),
                                new XAttribute("value", setting.Value))
                            );
                    }
                }

                SaveConfig();
            }
        }

        /// <summary>
        /// Checks if a particular translator is activate.
        /// </summary>
        /// <param name="providerName"></param>
        /// <returns></returns>
        public bool IsProviderSetActive(string providerName)
        {
            var translator = GetProvider(providerName);
            // A provider with no entry counts as active.
            if (translator == null) return true;

            // A missing "active" attribute also counts as active.
            return translator.Attribute("active").ValueOrDefault(true);
        }
        #endregion providser settings


        #region core
        /// <summary>
        /// Get a setting rooted at the <translations config=''
        /// </summary>
        /// <param name="settingName">name of attribute</param>
        /// <param name="defaultValue">default value (used if attrib is not there)</param>
        /// <returns></returns>
        public string GetCoreAttribSetting(string settingName, string defaultValue)
        {
            if (xmlConfig != null)
                return xmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Get a setting rooted at the <translations config=''
        /// </summary>
        /// <param name="settingName">name of attribute</param>
        /// <param name="defaultValue">default value (used if attrib is not there)</param>
        /// <returns></returns>
        public int GetCoreAttribSetting(string settingName, int defaultValue)
        {
            if (xmlConfig != null)
                return xmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Gets a bool Setting rooted at the <translations config=''
        /// </summary>
        /// <param name="settingName">name of attribute</param>
        /// <param name="defaultValue">default value (used if attrib is not there)</param>
        /// <returns></returns>
        public bool GetCoreAttribSetting(string settingName, bool defaultValue)
        {
            if (xmlConfig != null)
                return xmlConfig.Attribute(settingName).ValueOrDefault(defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Save a setting rooted at <translations config=''
        /// </summary>
        /// <param name="name">name of attirubte to save</param>
        /// <param name="value">value of attribute to save</param>
        /// <returns></returns>
        public bool SaveCoreAttribSetting(string name, object value)
        {
            if (xmlConfig == null) return false;

            var setting = xmlConfig.Attribute(name);
            if (setting == null)
            {
                setting = new XAttribute(name, value.ToString());
                xmlConfig.Add(setting);
            }
            else
                setting.Value = value.ToString();

            SaveConfig();
            return true;
        }

        /// <summary>
        /// Get a setting from the core config.
        /// </summary>
        /// <param name="name">node tree name of setting</param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetCoreSetting(string name, string defaultValue)
        {
            var setting = GetNodeTree(name);

            if (setting != null)
                return setting.ValueOrDefault(defaultValue);

            return defaultValue;
        }

        /// <summary>
        /// Get a list of setting from the core config.
        /// </summary>
        /// <param name="name">node tree name of setting</param>
        /// <returns></returns>
        public IDictionary<string, string> GetCoreList(string name)
        {
            var list = new Dictionary<string, string>();
            var setting = GetCoreSection(name);
            if (setting != null)
            {
                foreach (var node in setting.Elements("add"))
                {
                    var key = node.Attribute("key").ValueOrDefault(string.Empty);
                    var value = node.Attribute("value").ValueOrDefault(string.Empty);
                    // Entries with a blank key or value are skipped.
                    if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(value))
                    {
                        // Keys are lowercased, so callers must look them up in lower case. Two
                        // keys that differ only in case make Add throw.
                        list.Add(key.ToLower(), value);
                    }
                }
            }
            return list;
        }

        public bool GetCoreSetting(string name, bool defaultValue)
        {
            var setting = GetNodeTree(name);
            if (setting != null)
                return setting.ValueOrDefault(defaultValue);
            return defaultValue;
        }

        public XElement GetCoreSection(string name)
        {
            if (xmlConfig == null) return null;
            return GetNodeTree(name, true);
        }

        /// <summary>
        /// The path is walked below the config element. For example, "a/b" resolves config/a/b.
        /// Without create, any missing step gives null; with create, the missing elements are
        /// appended.
        /// </summary>
        internal XElement GetNodeTree(string tree, bool create = false)
        {
            if (xmlConfig == null || xmlConfig.Element("config") == null) return null;
            var branch = tree.ToDelimitedList("/");

            var node = xmlConfig.Element("config");

            foreach (var subTree in branch)
            {
                if (node.Element(subTree) != null)
                    node = node.Element(subTree);
                else
                {
                    if (!create) return null;
                    var newNode = new XElement(subTree);
                    node.Add(newNode);
                    node = newNode;
                }
            }

            return node;
        }

        #endregion

        #region Providers

        public string GetProviderSetting(string providerName, string key)
        {
            return GetProviderSetting(providerName, key, string.Empty);
        }

        public string GetProviderSetting(string providerName, string key, string defaultValue)
        {
            var provider = GetProvider(providerName);
            if (provider != null)
            {
                // The first matching key wins, and matching is case-sensitive.
                var element = provider.Elements("add")
                                 .FirstOrDefault(x => x.Attribute("key") != null && x.Attribute("key").Value == key);
                if (element != null)
                {
                    return element.Attribute("value").ValueOrDefault(defaultValue);
                }
 
            }
            return defaultValue;
        }


        public TValue GetProviderSetting<TValue>(string providerName, string key, TValue defaultValue)
        {
            var provider = GetProvider(providerName);
            if (provider != null)
            {
                var element = provider.Elements("add")
                                 .FirstOrDefault(x => x.Attribute("key") != null && x.Attribute("key").Value == key);
                if (element != null)
                {
                    return element.Attribute("value").ValueOrDefault(defaultValue);
                }
            }
            return defaultValue;
        }

        public IDictionary<string, object> GetProviderSettings(string providerName)
        {
            var settings = new Dictionary<string, object>();
            var provider = GetProvider(providerName);
            if (provider != null)
            {
                foreach (var element in provider.Elements("add"))
                {
                    var key = element.Attribute("key");
                    var val = element.Attribute("value");
                    if (key != null && val != null)
                    {
                        // Duplicate keys within one provider make Add throw.
                        settings.Add(key.Value, GetBaseValue(val.Value));
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Int is tried before bool. For example, "5" becomes int 5, "true" becomes bool true, and
        /// "abc" stays a string.
        /// </summary>
        private object GetBaseValue(string value)
        {
            var intAttempt = value.TryConvertTo<Int32>();
            if (intAttempt.Success)
                return intAttempt.Result;

            var boolAttempt = value.TryConvertTo<bool>();
            if (boolAttempt.Success)
                return boolAttempt.Result;

            return value;
        }

        /// <summary>
        /// Get the settings for a particular translation service.
        /// </summary>
        /// <param name="alias"></param>
        /// <returns></returns>
        private XElement GetProvider(string alias)
        {
            if (xmlConfig == null)
                return null;

            var providersNode = xmlConfig.Element("providers");
            if (providersNode != null)
            {
                // The provider name is matched exactly and the first match is returned.
                return providersNode.Elements("provider")
                        .FirstOrDefault(x => x.Attribute("name") != null && x.Attribute("name").Value == alias);
            }
            return null;
        }

        #endregion

    }
}
