/*
 * Resolves a culture code sent to the backoffice API into a CultureInfoView. When the code is
 * empty or the platform does not recognise it, the action returns a placeholder view with Id -1
 * and the name "Unknown".
 */
using System.Globalization;
using System.Net.Http;
using System.Web.Http;

using Welvemex.TranslationManager.Core.Models;

using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [PluginController("TranslationManager")]
    public class TranslationCultureApiController : TranslationApiController
    {
        [HttpGet]
        public CultureInfoView GetCultureInfo(string id)
        {
            if (!string.IsNullOrEmpty(id))
            {
                CultureInfo info = null;
                try
                {
                    // GetCultureInfo throws CultureNotFoundException for a name such as
                    // "xx-bogus"; catching it sends that case to the fallback view below instead
                    // of failing the request.
                    info = CultureInfo.GetCultureInfo(id);
                }
                catch (CultureNotFoundException)
                {
                    info = null;
                }

                if (info != null)
                    return info.ToCultureInfoView();
            }

            return new CultureInfoView()
            {
                Id = -1,
                Name = "Unknown",
                DisplayName = "Unknown"
            };
        }
    }
}
