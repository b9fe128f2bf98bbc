/*
 * Turns a culture view into its numeric LCID for storage, giving -1 when the culture is null so
 * the id column is still filled.
 */
using Welvemex.TranslationManager.Core.Models;
using System;
using AutoMapper;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class CultureToIdConverter : IValueConverter<CultureInfoView, int>
    {
        public int Convert(CultureInfoView source, ResolutionContext context)
        {
            if (source != null)
                return source.LCID;

            return -1;
        }
    }
}
