/*
 * Turns a stored LCID back into a culture view; ids of zero or below, such as the -1 written for a
 * null culture, give an empty view.
 */
using Welvemex.TranslationManager.Core.Models;
using System;
using System.Globalization;
using AutoMapper;

namespace Welvemex.TranslationManager.Core.Persistance.Mapping
{
    internal class IdToCultureConverter : IValueConverter<int, CultureInfoView>
    {
        public CultureInfoView Convert(int source, ResolutionContext context)
        {
            if (source > 0)
            {
                // An unknown positive LCID makes GetCultureInfo throw CultureNotFoundException
                // instead of returning the empty view.
                return CultureInfo.GetCultureInfo(source).ToCultureInfoView();
            }

            return new CultureInfoView();
        }
    }
}
