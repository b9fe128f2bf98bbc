/*
 * Turns an integer LCID back into a CultureInfoView through CultureInfo.GetCultureInfo, reversing
 * CultureToIdResolver. ResolveCore and Resolve share identical logic, and the context argument is
 * not read. An id that does not resolve gives an empty view rather than null or an exception.
 */
using Welvemex.TranslationManager.Core.Models;

namespace Welvemex.TranslationManager.Core.Persistance.Mappers
{
    using System.Globalization;

    internal class IdToCultureResolver : 
        AutoMapper.ValueResolver<int, CultureInfoView>
    {
	    protected override CultureInfoView ResolveCore(int source)
	    {
            // Zero and negative ids, such as the -1 written for a null culture, skip the lookup.
            if (source > 0)
            {
                try
                {
                    var culture = CultureInfo.GetCultureInfo(source);
                    if (culture != null)
                    {
                        return culture.ToCultureInfoView();
                    }
                }
                catch (System.Globalization.CultureNotFoundException) { }
            }
            // Reached for non-positive ids, and for ids the runtime rejects, because
            // CultureNotFoundException is caught and ignored.
            return new CultureInfoView();
	    }

        public CultureInfoView Resolve(int source, AutoMapper.ResolutionContext context)
        {
            if (source > 0)
            {
                try
                {
                    var culture = CultureInfo.GetCultureInfo(source);
                    if (culture != null)
                    {
                        return culture.ToCultureInfoView();
                    }
                }
                catch (System.Globalization.CultureNotFoundException) { }
            }
            return new CultureInfoView();
        }
    }
}
