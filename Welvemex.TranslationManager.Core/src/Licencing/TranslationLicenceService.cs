/*
 * Decides whether the package is licenced for the current site. It reads a key and a domain list
 * from translationManager.licence.config, checks the key against an MD5-based hash built from the
 * domains, and then matches the request host against those domains. The parsed file is cached in
 * _info until SaveLicenceInfo clears it, and a positive result from IsValidForHost is cached in
 * _licenced. Calls made with no request context, or for hosts ending in localhost or .local, pass
 * the host checks. RemoteLicenceCheck fetches a key from a remote service and writes it to the
 * same file through SaveLicenceInfo.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml.Linq;

using Welvemex.TranslationManager.Core.Models;

using Newtonsoft.Json;

using Umbraco.Core;
using Umbraco.Core.IO;

namespace Welvemex.TranslationManager.Core.Licencing
{
    public class TranslationLicenceService
    {
        /// <summary>
        /// Only IsValidForHost sets this to true, and only while a request is present; once true it
        /// ends every later IsValidForHost call at once. SaveLicenceInfo resets it to false only
        /// when given incomplete info.
        /// </summary>
        private bool _licenced;
        /// <summary>
        /// Cached parse of the config file. GetLicenceInfo returns it without reading disk, and
        /// SaveLicenceInfo nulls it so the next read reloads the file.
        /// </summary>
        private LicenceInfo _info;


        internal bool IsValidForHost()
        {
            // when the request was made, we were either at the root
            // or on the correct domain. so now we are done.
            if (_licenced) return true;

            // always a good idea to check that the request isn't null...
            try
            {
                // With no request context, or with a local host, the check passes without reading
                // the licence file. An exception while reading the request also passes.
                if (HttpContext.Current == null || HttpContext.Current.Request == null ||
                      isLocalHost(HttpContext.Current.Request.Url.Host))
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }

            try
            {
                var licenceInfo = GetLicenceInfo();

                if (licenceInfo == null)
                    return false;

                // do check...
                var licenced = CheckLicence(licenceInfo, true);

                // so we can use this the next time we check, 
                // which normally is from the componentn
                if (HttpContext.Current != null &&
                    HttpContext.Current.Request != null)
                    _licenced = licenced;

                return licenced;
            }
            catch
            {
                // if we have any errors in the licence check, we say its not licenced.
                // this means the actions will not show up.
                return false;
            }
        }

        internal LicenceState GetLicenceState()
        {
            var licenceInfo = GetLicenceInfo();

            if (licenceInfo == null)
                return LicenceState.None;

            // check the licence key and see if its valid
            var keyState = IsLicenceInfoValid(licenceInfo);

            // if the licence key is valid, check its valid for the domain
            // do allow localhost to get fullState as its easier for testing, 
            // if we did an actual request
            if (keyState >= LicenceState.TrialMode && !(IsLicenceForHost(licenceInfo) || isLocal()))
            {
                // A key that validates but whose domains do not cover the host gives
                // DomainInvalid. Local or context-free calls never get this state, and states
                // ranked below TrialMode are returned unchanged.
                return LicenceState.DomainInvalid;
            }

            // all is valid, return the state.
            return keyState;
        }

        public LicenceInfo GetLicenceInfo()
        {
            // After the first successful read the cached object is returned, so CheckedHost keeps
            // the host of the request that first loaded it.
            if (this._info != null) return this._info;

            // wrapping in CACHE, didn't seem to work. 
            string path = IOHelper.MapPath("~/config/translationManager.licence.config");
            // A missing file means no licence; callers turn null into LicenceState.None or false.
            if (!File.Exists(path))
                return null;

            
            var element = System.Xml.Linq.XElement.Load(path);
            if (element == null)
                return null;

            // Both elements must exist. Their text is used as it stands, so Domains holds the raw
            // comma-separated list.
            if (element.Element("domains") == null || 
                element.Element("licence") == null)
                return null;

            var info = new LicenceInfo
            {
                Domains = element.Element("domains").Value, 
                Key = element.Element("licence").Value,
            };

            // "NoHost" marks a read made outside any request.
            info.CheckedHost = "NoHost";

            // its possible the HttpContext is nulkl in this activity.
            if (HttpContext.Current != null &&
                HttpContext.Current.Request != null)
                    info.CheckedHost = System.Web.HttpContext.Current.Request.Url.Host;

            this._info = info;
            return info;
        }

        internal void SaveLicenceInfo(LicenceInfo info)
        {
            // Incomplete info writes nothing and clears _licenced, but it keeps _info, so
            // GetLicenceInfo still returns the previously cached licence.
            if (info == null || 
                string.IsNullOrWhiteSpace(info.Key) || 
                string.IsNullOrWhiteSpace(info.Domains))
            {
                this._licenced = false;
                return;
            }

            // Clearing the cache before writing makes the next GetLicenceInfo read the new values
            // back from disk.
            this._info = null;

            string path = IOHelper.MapPath("~/config/translationManager.licence.config");

            XElement element = null;

            if (!File.Exists(path))
            {
                // A new file starts with a TranslationManager root and empty domains and licence
                // elements, which are filled in below.
                element = new XElement("TranslationManager", 
                    new XElement("domains"), 
                    new XElement("licence"));
            }
            else
            {
                element = XElement.Load(path);

                if (element == null) return;
            }

            var domains = element.Element("domains");
            if (domains == null)
            {
                // Domains are stored lowercased, while the key is stored exactly as given, dashes
                // included.
                domains = new XElement("domains", info.Domains.ToLower());
                element.Add(domains);
            }
            else
            {
                domains.Value = info.Domains.ToLower();
            }

            var licence = element.Element("licence");
            if (licence == null)
            {
                licence = new XElement("licence", info.Key);
                element.Add(licence);
            }
            else
            {
                licence.Value = info.Key;
            }

            // Save overwrites the whole file at path with the updated element.
            element.Save(path);
        }


        /// <summary>
        /// Unlike IsValidForHost, this does not cache its result. Passing addLocalHost lets local
        /// or context-free calls succeed without checking the key.
        /// </summary>
        internal bool CheckLicence(LicenceInfo licenceInfo, bool addLocalHost = false)
        {
            if (addLocalHost)
            {
                if (HttpContext.Current == null || 
                    HttpContext.Current.Request == null ||
                    isLocalHost(HttpContext.Current.Request.Url.Host))
                {
                    return true;
                }
            }

            var state = IsLicenceInfoValid(licenceInfo);

            // A key state ranked below TrialMode fails before the host is looked at.
            if (state < LicenceState.TrialMode)
                return false;

            return IsLicenceForHost(licenceInfo);
        }


        // check the licence key isn't spoofed.
        internal LicenceState IsLicenceInfoValid(LicenceInfo licenceInfo)
        {
            if (licenceInfo == null || licenceInfo.Domains.IsNullOrWhiteSpace())
                return LicenceState.None;

            // The key format is chosen by length alone: 14 characters goes to the non-expiring
            // check, 21 to the expiring check, and any other length is Invalid.
            switch (licenceInfo.Key.Length)
            {
                case 14:
                    // non expiring.
                    return ValidateDomainLicence(licenceInfo);

                case 21:
                    // expiring.
                    return ValidateExpiringLicence(licenceInfo);
            }

            return LicenceState.Invalid;
        }

        private LicenceState ValidateDomainLicence(LicenceInfo licenceInfo)
        {
            // With dashes removed, the key must equal the first 12 hex characters of this string's
            // MD5. A matching 14-character key therefore holds exactly two dashes.
            var preHash = "translationmanager_" + licenceInfo.Domains.ToLower() + "_DOMAIN_SALT_PLACEHOLDER";
            var hash = this.GetHash(preHash, 12);
            // strip dashes
            if (licenceInfo.Key.Replace("-", "") != hash)
            {
                return LicenceState.Invalid;
            }

            return LicenceState.Licenced;
        }

        private LicenceState ValidateExpiringLicence(LicenceInfo licenceInfo)
        {
            // The part before the last dash, with its dashes removed, is compared with the hash.
            // In a 21-character key, a 14-character prefix with two dashes leaves 12 hash
            // characters, then a dash, then six date characters.
            var dateKey = GetPreDateKey(licenceInfo.Key).Replace("-", "");

            // A date that fails to parse comes back as DateTime.MinValue, which the comparison
            // below reports as Expired. The expiry day itself still counts as valid.
            var expiry = GetExpiryDate(licenceInfo.Key);
            // has it expired
            if (DateTime.Now.Date > expiry)
                return LicenceState.Expired;

            var domains = licenceInfo.Domains.ToLower();
            // The hash input uses the date in MMyyyydd form, not the yyMMdd form embedded in the
            // key, so the key's date must re-encode to the same string.
            var dateString = expiry.ToString("MMyyyydd");

            var preHash = $"translationmanager_{domains}_{dateString}_EXPIRY_SALT_PLACEHOLDER";
            var hash = GetHash(preHash, 12);

            if (dateKey != hash)
            {
                return LicenceState.Invalid;
            }

            // we are good
            return LicenceState.Licenced;
        }

        private string GetPreDateKey(string key)
        {
            return key.Substring(0, key.LastIndexOf('-'));
        }

        internal DateTime GetExpiryDate(string key)
        {
            // Keys of any other length are treated as never expiring.
            if (key.Length != 21)
                return DateTime.MaxValue;

            var usCulture = new CultureInfo("en-US");

            var dateString = key.Substring(key.LastIndexOf('-') + 1);
            var builder = new StringBuilder(dateString);
            for (var i = 0; i < dateString.Length; i++)
            {
                // Each date character is shifted down 17 code points, so 'A' becomes '0' and 'J'
                // becomes '9', and the six resulting digits are parsed as yyMMdd.
                builder[i] = (char)(dateString[i] - 17);
            }

            DateTime result;
            if (DateTime.TryParseExact(builder.ToString(), "yyMMdd", usCulture, DateTimeStyles.None, out result))
            {
                return result;
            }

            return DateTime.MinValue;

        }

        internal bool IsLicenceForHost(LicenceInfo licenceInfo)
        {
            var host = HttpContext.Current.Request.Url.Host.ToLower();

            // The stored list is lowercased and split on commas before any comparison.
            var domainList = licenceInfo.Domains.ToLower().ToDelimitedList(",");

            // if the domain is the provider key, return true.
            if (domainList.InvariantContains("provider_key"))
            {
                return true;
            }

            // When licenceInfo.Expires is true, the host is not compared at all.
            if (licenceInfo.Expires) return true;

            bool found = false;

            if (domainList.InvariantContains(host))
            {
                found = true;
            }
            else
            {
                // try to be smart about www.blah.com and blah.com
                var tryHost = host;
                var max = 10;

                // Each pass drops the leftmost label, so a.b.c is tried as a.b.c and then b.c. A
                // label with no dot left is never tried, and max caps the loop at 10 passes.
                while (tryHost.IndexOf('.') > 0 && max > 0)
                {
                    if (domainList.InvariantContains(tryHost))
                    {
                        found = true;
                        break;
                    }
                    tryHost = tryHost.Substring(tryHost.IndexOf('.') + 1);
                    max -= 1;
                }
            }

            return found;
        }

        private string GetHash(string preHash, int length)
        {
            // Empty input yields an empty hash, which no non-empty key part can match.
            if (string.IsNullOrWhiteSpace(preHash)) return string.Empty;

            byte[] inputBytes = Encoding.ASCII.GetBytes(preHash);
            if (inputBytes == null) return string.Empty;

            using (var md5 = MD5.Create())
            {
                // The MD5 digest is written as 32 upper-case hex characters and cut to the first
                // length characters.
                var hash = BitConverter.ToString(md5.ComputeHash(inputBytes))
                                                   .Replace("-", "").ToUpper();
                return hash.Substring(0, length);
            }
        }


        internal bool isLocal()
        {
            return HttpContext.Current == null || HttpContext.Current.Request == null || isLocalHost(HttpContext.Current.Request.Url.Host);
        }

        internal bool isLocalHost(string host)
        {
            // This is a suffix match, so any host ending in localhost, not only localhost itself,
            // counts as local, as does any host ending in .local.
            return host.InvariantEndsWith("localhost") || host.InvariantEndsWith(".local");
        }

        internal bool isAzure(string host)
        {
            return host.InvariantEndsWith(".azurewebsites.net");
        }

        internal bool RemoteLicenceCheck(LicenceInfo licenceInfo)
        {
            // add another hash so enyone snooping the URL 
            // can't work out the key and domains.
            var urlHash = GetHash(licenceInfo.Key + "_" + licenceInfo.Domains, 12)
                                                .Insert(6, "-");

            // The query carries only the dashed 13-character hash built above.
            var validationUrl = "https://licensing.example/translate/check?hash=" + urlHash;
            try
            {
                using (var client = new WebClient())
                {
                    // An empty body, a failed download or a parse error all return false.
                    var jsonString = client.DownloadString(validationUrl);
                    if (!string.IsNullOrWhiteSpace(jsonString))
                    {
                        var info = JsonConvert.DeserializeObject<RemoteLicenceInfo>(jsonString);
                        // On a valid reply, the returned key and domains overwrite the config file
                        // through SaveLicenceInfo, which also drops the cached _info.
                        if (!info.Valid)
                            return false; // not created, or otherwise inactive.

                        // update our licence info object
                        this.SaveLicenceInfo(new LicenceInfo
                        {
                            
                            Key = info.Key, Domains = info.Domains
                        });

                        // we are good.
                        return true;
                    }
                }
            }
            catch
            {
                // no licence.
                return false;
            }

            return false;
        }

        /// <summary>
        /// Shape of the remote service's JSON reply; Json.NET matches its fields to these
        /// properties by name.
        /// </summary>
        private class RemoteLicenceInfo
        {
            public string Hash { get; set; }
            public bool Valid { get; set; }
            public string Key { get; set; }
            public string Domains { get; set; }
        }

    }
}
