/*
 * Returns the translation status entries for one node to the back office, cutting the list short
 * when the licence does not cover the current host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Welvemex.TranslationManager.Core.Licencing;
using Welvemex.TranslationManager.Core.Services;
using Umbraco.Core;
using Umbraco.Web.Mvc;

namespace Welvemex.TranslationManager.Core.Controllers
{
    [PluginController("TranslationManager")]
	public class TranslationStatusApiController : TranslationApiController
	{
		private readonly TranslationStatusService statusService;
		private readonly TranslationLicenceService licenceService;

		public TranslationStatusApiController(TranslationStatusService statusService,
            TranslationLicenceService licenceService)
		{
			this.statusService = statusService;
			this.licenceService = licenceService;
		}

		[HttpGet]
		public IEnumerable<TranslationNodeStatus> GetStatus(int id)
		{
			var status = statusService.GetTranslationStatus(id, true);

			// On an unlicensed host a list of several entries is cut to its first, so only one
			// status is shown; null or a single entry passes through unchanged.
			if (!licenceService.IsValidForHost())
			{
				if (status != null)
				{
					if (status.Count() > 1)
					{
						return status.FirstOrDefault().AsEnumerableOfOne();
					}
				}
			}

			return status;
		}
	}
}
