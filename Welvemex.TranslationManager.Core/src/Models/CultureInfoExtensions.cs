/*
 * Flattens a CultureInfo into a CultureInfoView, copying its LCID as Id plus its display, specific
 * and ISO names; a null culture returns null rather than throwing.
 */
using System.Globalization;

namespace Welvemex.TranslationManager.Core.Models
{
    public static class CultureInfoExtensions
    {
        public static CultureInfoView ToCultureInfoView(this CultureInfo culture)
        {
            if (culture != null)
            {
                // CultureInfoView.ToCultureInfo rebuilds a culture from Name alone, so the other
                // copied fields are for display.
                return new CultureInfoView()
                {
                    Id = culture.LCID,
                    DisplayName = culture.DisplayName,
                    Name = culture.Name,
                    TwoLetterISOLanguageName = culture.TwoLetterISOLanguageName,
                    ThreeLetterISOLanguageName = culture.ThreeLetterISOLanguageName,
                    ThreeLetterWindowsLanguageName = culture.ThreeLetterWindowsLanguageName
                };
            }
            return null;
        }
    }
}
