// Stand-in for the Umbraco 8 host's configuration (Umbraco.Core.Configuration) and file paths
// (Umbraco.Core.IO): configs registered by composers, the settings read from the site folder, and
// IOHelper.MapPath onto the site folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace Umbraco.Core.Configuration
{
    public class Configs
    {
        private readonly Dictionary<Type, Lazy<object>> configs = new Dictionary<Type, Lazy<object>>();

        public void Add<TConfig>(Func<TConfig> factory) where TConfig : class
            => configs[typeof(TConfig)] = new Lazy<object>(factory);

        public TConfig GetConfig<TConfig>() where TConfig : class
            => configs.TryGetValue(typeof(TConfig), out var config) ? (TConfig)config.Value : null;
    }
}

namespace Umbraco.Core.Configuration.UmbracoSettings
{
    public interface IContentSection
    {
        string NotificationEmailAddress { get; }
    }

    public interface IUmbracoSettingsSection
    {
        IContentSection Content { get; }
    }

    /// <summary>The host's settings, from config/umbracoSettings.config of the site folder.</summary>
    public class UmbracoSettings : IUmbracoSettingsSection, IContentSection
    {
        public UmbracoSettings(string file)
        {
            var notifications = File.Exists(file)
                ? System.Xml.Linq.XElement.Load(file).Element("content")?.Element("notifications")?.Element("email")?.Value
                : null;
            NotificationEmailAddress = notifications ?? "noreply@localhost";
        }

        public IContentSection Content => this;
        public string NotificationEmailAddress { get; }
    }
}

namespace Umbraco.Core
{
    using Umbraco.Core.Configuration;
    using Umbraco.Core.Configuration.Grid;
    using Umbraco.Core.Configuration.UmbracoSettings;

    public static class ConfigsExtensions
    {
        public static IUmbracoSettingsSection Settings(this Configs configs) => configs.GetConfig<IUmbracoSettingsSection>();

        public static IGridConfig Grids(this Configs configs) => configs.GetConfig<IGridConfig>();
    }
}

namespace Umbraco.Core.IO
{
    public static class IOHelper
    {
        /// <summary>The site folder that ~/ paths map onto.</summary>
        public static string Root { get; set; } = Directory.GetCurrentDirectory();

        /// <summary>
        /// Here paths are mapped against Root alone, whereas Umbraco maps them through the web host
        /// when it runs under one.
        /// </summary>
        public static string MapPath(string path)
        {
            var relative = path.TrimStart('~').TrimStart('/', '\\').Replace('\\', '/');
            return Path.Combine(Root, relative);
        }
    }
}
