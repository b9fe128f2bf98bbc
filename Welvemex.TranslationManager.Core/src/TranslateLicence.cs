/*
 * Decides whether the site is licensed for the current request host, using a domains list and key
 * stored in ~/config/translationManager.licence.config. IsLicenced is the main entry: it returns
 * true when the static flag is set, when there is no HTTP context, or for local hosts, and
 * otherwise loads the file and runs CheckLicence, returning false if anything throws. A key is
 * valid when, with dashes removed, it equals the first 12 upper-case hex characters of an MD5 hash
 * of the lower-cased domains wrapped in fixed text. The host must then match a listed domain or
 * one of its parent domains. SaveLicenceInfo writes the domains and key back to the file and
 * clears the flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Umbraco.Core;
using Umbraco.Core.IO;
using Umbraco.Core.Logging;

namespace Welvemex.TranslationManager.Core
{
    class TranslateLicence
    {
        /// <summary>
        /// global flag to test if we are licensed
        /// </summary>
        internal static bool _licenced = false;

        /// <summary>
        /// Exceptions from reading or checking the file are logged as warnings and reported as
        /// unlicensed rather than thrown.
        /// </summary>
        internal static bool IsLicenced()
        {
            // if we have already been marked as licenced
            // then just return true, otherwise check the licence
            if (_licenced) return true;

            try
            {
                if (System.Web.HttpContext.Current == null ||
                    (isLocalHost(System.Web.HttpContext.Current.Request.Url.Host)))
                    return true;
            }
            catch(System.Web.HttpException)
            {
                // if the http context is completely down (?!) 
                return true; 
            }

            try
            {
                var licenceInfo = GetLicenceInfo();
                if (licenceInfo == null)
                    return false;

                // The addLocalHost argument repeats the local-host test, and the result is not
                // stored in _licenced here.
                return CheckLicence(licenceInfo, true);
            }
            catch (Exception ex)
            {
                LogHelper.Warn<TranslateLicence>("Licence Error: {0}", () => ex.Message);
                return false;
            }
        }

        /// <summary>
        /// gets the hash of a string
        /// </summary>
        /// <param name="preHash"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private static string GetHash(string preHash, int length)
        {
            if(preHash.IsNullOrWhiteSpace())
            {
                return string.Empty;
            }

            var bytes = Encoding.ASCII.GetBytes(preHash);
            if (bytes == null)
                return string.Empty;

            using (var md5 = MD5.Create())
            {
                // MD5 gives 16 bytes, that is 32 hex characters once dashes are removed, so a
                // length above 32 makes Substring throw.
                return BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToUpper().Substring(0, length);
            }
        }

        /// <summary>
        /// gets the licence info from the disk
        /// </summary>
        /// <returns></returns>
        public static LicenceInfo GetLicenceInfo()
        {
            var filepath = IOHelper.MapPath("~/config/translationManager.licence.config");
            if(! File.Exists(filepath))
            {
                return null;
            }

            // Malformed XML makes Load throw, and IsLicenced turns that into false.
            var info = XElement.Load(filepath);
            if (info == null)
                return null;

            // Both the domains and licence elements must exist, or the file counts as absent.
            if (info.Element("domains") == null || info.Element("licence") == null)
            {
                return null;
            }

            // Valid and Licenced stay false here, because only Domains and Key come from the file.
            return new LicenceInfo()
            {
                Domains = info.Element("domains").Value,
                Key = info.Element("licence").Value
            };
        }

        /// <summary>
        /// saves the licence info to disk
        /// </summary>
        /// <param name="info"></param>
        public static void SaveLicenceInfo(LicenceInfo info)
        {
            // A null info, a blank key or blank domains leaves the file untouched and only clears
            // the flag.
            if (info == null ||
                string.IsNullOrWhiteSpace(info.Key) ||
                string.IsNullOrWhiteSpace(info.Domains))
            {
                _licenced = false;
                return;
            }

            var filepath = IOHelper.MapPath("~/config/translationManager.licence.config");

            XElement licenceElement = null;
            if(!File.Exists(filepath))
            {
                // A missing file gets a new TranslationManager root with empty domains and licence
                // elements, which are filled in below.
                licenceElement = new XElement("TranslationManager", new XElement("domains"), new XElement("licence"));
            }
            else
            {
                licenceElement = XElement.Load(filepath);
                if (licenceElement == null)
                    return; 
            }

            var domainElement = licenceElement.Element("domains");
            if (domainElement == null)
            {
                // Domains are stored lower-cased, the same form IsLicenceInfoValid hashes.
                domainElement = new XElement("domains", info.Domains.ToLower());
                licenceElement.Add(domainElement);
            }
            else
            {
                domainElement.Value = info.Domains.ToLower();
            }

            var keyElement = licenceElement.Element("licence");
            if (keyElement == null)
            {
                keyElement = new XElement("licence", info.Key);
                licenceElement.Add(keyElement);
            }
            else
            {
                keyElement.Value = info.Key;
            }

            licenceElement.Save(filepath);
            // The flag is cleared after every save, so IsLicenced does not skip its check because
            // of an earlier flag.
            _licenced = false;

        }

        /// <summary>
        /// simple way to check if we are licenced 
        /// for the domain we are working on
        /// </summary>
        /// <returns></returns>
        public static bool GetLicenceState()
        {
            // Only the key is checked here, not whether the current host is in the list.
            var licenceInfo = GetLicenceInfo();
            if (licenceInfo == null)
                return false;

            return IsLicenceInfoValid(licenceInfo);        
        }

        /// <summary>
        /// Checks the licence info to see if we are licenced for this domain
        /// 
        /// </summary>
        /// <param name="licenceInfo"></param>
        /// <param name="addLocalHost"></param>
        /// <returns></returns>
        internal static bool CheckLicence(LicenceInfo licenceInfo, bool addLocalHost = false)
        {
            // Reads the current HTTP request's host, so a request context is needed.
            var host = System.Web.HttpContext.Current.Request.Url.Host;
            if(addLocalHost && isLocalHost(host))
            {
                // local host auto licence
                return true;
            }

            if (!IsLicenceInfoValid(licenceInfo))
                return false;

            return IsLicenceForHost(licenceInfo);
        }

        internal static bool IsLicenceInfoValid(LicenceInfo licenceInfo)
        {
            if (licenceInfo == null || licenceInfo.Domains.IsNullOrWhiteSpace())
                return false;

            // The domains string is hashed as a whole, so the key fits only that exact list;
            // adding or reordering a domain needs a new key.
            var licenceKey = GetHash("LICENCE_SALT_PREFIX_" + licenceInfo.Domains.ToLower() + "_LICENCE_SALT_SUFFIX", 12);
            // Dashes are stripped from the stored key, so the 12 characters may be written in
            // groups such as four-four-four; the compare is case-sensitive, so the key must be
            // upper-case.
            return (licenceKey == licenceInfo.Key.Replace("-", ""));
        }

        internal static bool IsLicenceForHost(LicenceInfo licenceInfo)
        {
            var host = System.Web.HttpContext.Current.Request.Url.Host.ToLower();

            var domains = licenceInfo.Domains.ToLower().ToDelimitedList(",");
            // A "provider_key" entry in the list licenses any host.
            if (domains.InvariantContains("provider_key"))
                return true;

            var licenced = false;
            if (domains.InvariantContains(host))
            {
                licenced = true;
            }
            else
            {
                // check sub.domain.com
                var hostName = host;
                int watchDog = 0;
                while (hostName.IndexOf('.') > 0 && watchDog < 10)
                {
                    if (domains.InvariantContains(hostName))
                    {
                        LogHelper.Debug<TranslateLicence>("Matched on: {0}", () => hostName);
                        licenced = true;
                        break;
                    }
                    else
                    {
                        hostName = hostName.Substring(hostName.IndexOf('.')+1);
                    }

                    watchDog++;
                }
            }

            return licenced;
        }

        private static bool isLocalHost(string host)
        {
            // Matches hosts such as "localhost" or "site.local", with no case sensitivity.
            return host.InvariantEndsWith("localhost") || host.InvariantEndsWith(".local");
        }
    }
}
