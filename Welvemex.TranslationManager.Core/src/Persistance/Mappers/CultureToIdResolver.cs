/*
 * Maps a CultureInfoView to its integer LCID for AutoMapper, with two entry points that apply the
 * same null-to-minus-one rule.
 */
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mappers
{
    internal class CultureToIdResolver :
        AutoMapper.ValueResolver<CultureInfoView, int>
    {
        protected override int ResolveCore(CultureInfoView source)
	    {
            if (source != null)
            {
                return source.LCID;
            }
            // A null view yields -1, which IdToCultureResolver sends down its non-positive path to
            // an empty view.
            return -1;
	    }

        public int Resolve(CultureInfoView source, AutoMapper.ResolutionContext context)
        {
            if (source != null)
            {
                return source.LCID;
            }
            return -1;
        }
    }
}
