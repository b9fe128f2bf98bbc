using System.Net.Http;
using System.Web.Http;

using Umbraco.Core.Services;
using Umbraco.Web;
using Umbraco.Web.WebApi;

namespace Welvemex.TranslationManager.Core.Controllers
{
    /// <summary>
    /// Base for the package's backoffice API controllers. As an UmbracoAuthorizedApiController, its
    /// actions need a signed-in backoffice user.
    /// </summary>
    public abstract class TranslationApiController : UmbracoAuthorizedApiController
    {
        [HttpGet]
        public bool GetApiService()
        {
            // a call to / no action will pick this at
            // the base of the controller if it exists.
            // if you don't output anything it just hangs.
            // so we return this.

            // you can then use this call to check if the api
            // controller is installed in the client scripts.
            return true;
        }
    }
}
