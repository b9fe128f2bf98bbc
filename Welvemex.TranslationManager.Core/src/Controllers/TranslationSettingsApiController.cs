/*
 * Backs the back-office translation settings screens. It lists settings tabs found by scanning for
 * settings types, reports an update check and setup details, reads and writes core configuration
 * values and the licence, and supplies provider promotion content. Update data and remote provider
 * content are kept in the runtime cache under fixed keys. Network failures fall back to a
 * placeholder update or to a local providers file. GetSettings reads and SaveSettings writes
 * through shared configuration key strings, so renaming a key means changing both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Http;
using Welvemex.TranslationManager.Core.Configuration;
using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Models;
using Welvemex.TranslationManager.Core.Providers;
using Welvemex.TranslationManager.Core.Services;
using Welvemex.TranslationManager.Core.ValueMappers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbraco.Core;
using Umbraco.Core.Cache;
using Umbraco.Core.Composing;
using Umbraco.Core.IO;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
	[PluginController("TranslationManager")]
	public class TranslationSettingsApiController : TranslationApiController
	{
		private readonly TranslationSetService setService;
		private readonly TranslationLicenceService licenceService;
		private readonly TranslationProviderCollection providers;
		private readonly ValueMapperCollection valueMappers;

		/// <summary>
		/// Dependencies arrive through the constructor and are only read afterwards; the controller
		/// keeps no other state of its own.
		/// </summary>
		public TranslationSettingsApiController(TranslationSetService setService, 
            TranslationLicenceService licenceService, 
            TranslationProviderCollection providers, 
            ValueMapperCollection valueMappers)
		{
			this.setService = setService;
			this.licenceService = licenceService;
			this.providers = providers;
			this.valueMappers = valueMappers;
		}

		[HttpGet]
		public IEnumerable<SettingsTab> GetTabs()
		{
			var tabs = new List<SettingsTab>();
			// Tab ids start at 10 and rise by one for each settings type that instantiates, so the
			// first two tabs get Id 10 with alias "tab10" and Id 11 with alias "tab11".
			int id = 10;

			// find all the settings types.
			var settingsFinders = TypeFinder.FindClassesOfType<ITranslationManagerSettings>();
			foreach (var finder in settingsFinders)
			{
				// Activator needs a public parameterless constructor, and a type without one
				// throws and fails the whole request; an instance that fails the cast is skipped
				// without using up an id.
				var settings = Activator.CreateInstance(finder) as ITranslationManagerSettings;
				if (settings != null)
				{
					// Active is sent as false for every tab, so choosing the open tab is left to
					// the client.
					tabs.Add(new SettingsTab()
					{
						Id = id,
						Label = settings.Name,
						View = settings.View,
						Alias = string.Format("tab{0}", id),
						Active = false
					});
					id++;
				}
			}

			return tabs;
		}

		[HttpGet]
		public TranslateUpdate GetUpdate()
		{
			try
			{
				// A cached result skips the remote call entirely; only successful replies are
				// cached, so a failed check is retried on the next request.
				var cachedUpdate = AppCaches.RuntimeCache.GetCacheItem<TranslateUpdate>("tm_update");
				if (cachedUpdate != null)
				{
					return cachedUpdate;
				}

				var sets = setService.GetAll();
				var sites = sets.SelectMany(x => x.Sites);
				// Languages counts distinct culture names across every site while sites counts
				// them all, e.g. sites with en-GB, fr-FR and fr-FR give languages 2 and sites 3.
				var languages = sites.Select(x => x.CultureName).Distinct().Count();
				var valid = licenceService.IsValidForHost();

				var version = typeof(Translate).Assembly.GetName().Version.ToString();

				var queryString =
					string.Format("v={0}&c={1}&l={2}&s={3}&l={4}", version, sets.Count(), languages, sites.Count(), valid);
				var webClient = new WebClient();
				var infoUri = new Uri("https://updates.example/translate/v8/version/?" + queryString);
				var content = webClient.DownloadString(infoUri);

				// The reply is expected to be JSON matching TranslateUpdate; a parse error lands
				// in the catch below like any network error.
				cachedUpdate = Newtonsoft.Json.JsonConvert.DeserializeObject<TranslateUpdate>(content);

				AppCaches.RuntimeCache.InsertCacheItem("tm_update", () => cachedUpdate);

				return cachedUpdate;
			}
			catch (Exception ex)
			{
				// Any failure, whether from the set service, the licence check, the download or
				// the parse, becomes a placeholder with Version "unknown" and the exception text,
				// so the endpoint itself does not fail.
				return new TranslateUpdate()
				{
					Version = "unknown",
					Message = "Unable to check for updates " + ex.Message
				};
			}
		}

		[HttpGet]
		public TranslateSetupInfo GetSetup()
		{
			// Provider Enabled is each provider's Active() at request time, and each mapper's
			// Editors list is flattened into one comma-separated string, so two entries A and B
			// become "A,B".
			return new TranslateSetupInfo()
			{
				CoreVersion = typeof(Translate).Assembly.GetName().Version.ToString(),
				Providers = providers.Select(x => new TranslateProviderInfo() { Name = x.Name, Alias = x.Alias, Enabled = x.Active() }).ToList(),
				Mappers = valueMappers.Select(x => new TranslateMapperInfo() { Name = x.Name, Editors = String.Join(",",x.Editors)}).ToList(),
				CustomMappings = valueMappers.CustomMappings
			};
		}
		
		[HttpGet]
		public TranslateSettings GetSettings()
		{
			// Attribute settings and path-style settings are read through two different config
			// calls; the second argument of each supplies a default, such as 180 for the check
			// period and 25 for the batch size.
			var coreConfig = Current.Configs.Translate();
			var output = new TranslateSettings();

			output.CheckPeriod = coreConfig.GetCoreAttribSetting("scheduleCheckPeriod", 180);
			output.BackgroundCheck = coreConfig.GetCoreAttribSetting("backgroundCheck", true);
			output.AutoTranslate = coreConfig.GetCoreAttribSetting("autoTranslate", true);
			output.HideLicenceTab = coreConfig.GetCoreAttribSetting("hideLicenceTab", false);
			output.IncludeEmpty = coreConfig.GetCoreAttribSetting("includeEmpty", false);
			output.ShowHistory = coreConfig.GetCoreAttribSetting("history", true);
			output.BatchSize = coreConfig.GetCoreAttribSetting("batchSize", 25);
			output.Fixup = coreConfig.GetCoreAttribSetting("fixup", false);
			output.ReturnToPending = coreConfig.GetCoreAttribSetting("returnToPending", false);
			output.Links.UpdateInline = coreConfig.GetCoreSetting("links/inline", false);
			output.Links.UpdatePicked = coreConfig.GetCoreSetting("links/pickers", false);

			output.Notify.Pending = coreConfig.GetCoreSetting("Notify/Pending", "");
			output.Notify.Approved = coreConfig.GetCoreSetting("Notify/Approved", "");
			output.Notify.Received = coreConfig.GetCoreSetting("Notify/Received", "");
			output.Notify.Submitted = coreConfig.GetCoreSetting("Notify/Submitted", "");

			output.Licence = licenceService.GetLicenceInfo();

            // With no stored licence the client gets an empty LicenceInfo rather than null, and
            // state, validity and expiry are not computed.
            if (output.Licence == null)
            {
                output.Licence = new LicenceInfo();
            }
            else
            {
                output.Licence.State = licenceService.GetLicenceState();
                output.Licence.Valid = licenceService.IsValidForHost();
                // IsLocal is judged from the host of this request, so the same install can report
                // differently when reached by a local name or by its public name.
                output.Licence.IsLocal = licenceService.isLocalHost(Request.RequestUri.Host);

                output.Licence.ExpiryDate = licenceService.GetExpiryDate(output.Licence.Key);

                // DateTime.MaxValue marks a licence that never expires; any earlier date sets
                // Expires and a day count.
                if (output.Licence.ExpiryDate < DateTime.MaxValue)
                {
                    output.Licence.Expires = true;
                    // TimeSpan.Days truncates, so an expiry 10 days 20 hours away gives 10, and a
                    // date already passed gives zero or a negative number.
                    output.Licence.Remaining = (output.Licence.ExpiryDate - DateTime.Now).Days;
                }
                else
                {
                    output.Licence.Expires = false;
                }
            }

			output.TagSettings = new TagSettings();
			// Inline tag mapping defaults to the img and a tags with the title and alt attributes,
			// each kept as one comma-separated string.
			output.TagSettings.Tags = coreConfig.GetCoreSetting("mappers/inline/tags", "img,a");
			output.TagSettings.Attributes = coreConfig.GetCoreSetting("mappers/inline/attributes", "title,alt");

			return output;
		}

		[HttpPost]
		public void SaveSettings(TranslateSettings settings)
		{
			// Plain fields are written first; each optional block below is saved only when
			// present, so a client can omit Notify, Links, Licence or TagSettings to leave their
			// stored values alone.
			if (settings == null)
				throw new ArgumentNullException("settings");

			var config = Current.Configs.Translate();

			config.SaveCoreAttribSetting("scheduleCheckPeriod", settings.CheckPeriod);
			config.SaveCoreAttribSetting("backgroundCheck", settings.BackgroundCheck);
			config.SaveCoreAttribSetting("autoTranslate", settings.AutoTranslate);
			config.SaveCoreAttribSetting("includeEmpty", settings.IncludeEmpty);
			config.SaveCoreAttribSetting("history", settings.ShowHistory);
			config.SaveCoreAttribSetting("batchSize", settings.BatchSize);
			config.SaveCoreAttribSetting("fixup", settings.Fixup);
			config.SaveCoreAttribSetting("returnToPending", settings.ReturnToPending);

			if (settings.Notify != null)
			{
				// A null notification entry leaves the stored value untouched, whereas an empty
				// string overwrites it.
				if (settings.Notify.Pending != null)
					config.SaveCoreSetting("Notify/Pending", settings.Notify.Pending);

				if (settings.Notify.Approved != null)
					config.SaveCoreSetting("Notify/Approved", settings.Notify.Approved);

				if (settings.Notify.Received != null)
					config.SaveCoreSetting("Notify/Received", settings.Notify.Received);

				if (settings.Notify.Submitted != null)
					config.SaveCoreSetting("Notify/Submitted", settings.Notify.Submitted);
			}

			if (settings.Links != null)
			{
				// The booleans are stored in their ToString form, "True" or "False".
				config.SaveCoreSetting("links/pickers", settings.Links.UpdatePicked.ToString());
				config.SaveCoreSetting("links/inline", settings.Links.UpdateInline.ToString());
			}

			if (settings.Licence != null)
			{
				// Licence data goes to the licence service rather than into the core
				// configuration.
				licenceService.SaveLicenceInfo(settings.Licence);
			}

			if (settings.TagSettings != null)
			{
				// Null tag or attribute lists are stored as empty strings, so a TagSettings block
				// that is sent always overwrites both values.
				config.SaveCoreSetting("mappers/inline/tags", settings.TagSettings.Tags ?? "");
				config.SaveCoreSetting("mappers/inline/attributes", settings.TagSettings.Attributes ?? "");
			}
		}

		[HttpGet]
		public bool CheckLicence()
		{
			// Without a stored licence the remote check is skipped and false is returned.
			var licence = licenceService.GetLicenceInfo();
			if (licence != null)
			{
				return licenceService.RemoteLicenceCheck(licence);
			}

			return false;
		}

		[HttpGet]
		public JObject GetProvidersContent()
		{
			var coreConfig = Current.Configs.Translate();
			var hideBoxes = coreConfig.GetCoreAttribSetting("HideProviderBoxes", true);
			// Provider boxes are hidden unless configured otherwise; then the client gets an empty
			// providers array, parsed by Json.NET despite the unquoted name, and no remote or
			// local content is read.
			if (hideBoxes)
			{
				// blank empty 
				return JsonConvert.DeserializeObject<JObject>("{providers: []}");
			}

			try
			{
				// Content comes from the cache, the remote feed or the local file; text that does
				// not parse as JSON yields an empty object instead of an error.
				var providerContent = GetContent();
				return JsonConvert.DeserializeObject<JObject>(providerContent);
			}
			catch
			{
				return new JObject();
			}
		}

		/// <summary>
		/// reads the provider content from the remote site (cached)
		/// </summary>
		/// <returns></returns>
		private string GetContent()
		{
			var coreConfig = Current.Configs.Translate();

			// With AddOnPing switched off, the cache and the remote feed are bypassed and only the
			// local file is used.
			if (!coreConfig.GetCoreAttribSetting("AddOnPing", true))
				return GetLocal();

			// The cache entry is shared across requests under the key tm_providercontent; an empty
			// cached string counts as a miss.
			string remoteProviderContent = AppCaches.RuntimeCache.GetCacheItem<string>("tm_providercontent");
			if (!string.IsNullOrEmpty(remoteProviderContent))
				return remoteProviderContent;

			var providerContentUrl = "https://updates.example/translate/providers/json/";

			try
			{
				using (var webclient = new WebClient())
				{
					var content = webclient.DownloadString(providerContentUrl);
					// Blank replies are still returned but not cached, so the next call downloads
					// again.
					if (!string.IsNullOrWhiteSpace(content))
					{
						AppCaches.RuntimeCache.InsertCacheItem("tm_providercontent", () => content);
					}

					return content;
				}
			}
			catch
			{
				// Any download failure falls back to the local file rather than surfacing an
				// error.
				return GetLocal();
			}
		}

		private string GetLocal()
		{
			try
			{
				// The file path under App_Plugins is mapped to a physical path; when the file is
				// missing or reading throws, the empty providers list below is returned.
				var localFile = IOHelper.MapPath("~/App_Plugins/TranslationManager/providers.json");
				if (System.IO.File.Exists(localFile))
					return System.IO.File.ReadAllText(localFile);
			}
			catch
			{ }

			return "{providers:[]}";
		}


	}

	/// <summary>
	/// These response classes use the default naming strategy, so their property names reach the
	/// client exactly as written rather than camel-cased.
	/// </summary>
	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
	public class SettingsTab
	{
		public int Id { get; set; }
		public string Label { get; set; }
		public string View { get; set; }
		public bool Active { get; set; }
		public string Alias { get; set; }
	}

	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
	public class TranslateUpdate
	{
		public string Version { get; set; }
		public string Message { get; set; }
		public string Link { get; set; }
	}

	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
	public class TranslateSetupInfo
	{
		/// <summary>
		/// Both lists start empty, so serialised output shows an empty array rather than null
		/// unless a caller replaces them.
		/// </summary>
		public TranslateSetupInfo()
		{
			Providers = new List<TranslateProviderInfo>();
			this.Mappers = new List<TranslateMapperInfo>();
		}
		public string CoreVersion { get; set; }
		public List<TranslateProviderInfo> Providers { get; set; }
		public List<TranslateMapperInfo> Mappers { get; set; }

		public IDictionary<string, string> CustomMappings { get; set; }
	}

	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
	public class TranslateProviderInfo
	{
		public string Name { get; set; }
		public string Alias { get; set; }
		public bool Enabled { get; set; }
	}

	[JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.DefaultNamingStrategy))]
	public class TranslateMapperInfo
	{
		public string Name { get; set; }
		/// <summary>
		/// Holds the mapper's Editors entries joined with commas, as built in GetSetup.
		/// </summary>
		public string Editors { get; set; }
	}
}
