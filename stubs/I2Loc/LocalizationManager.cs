// Stand-in for I2.Loc.LocalizationManager (I2 Localization): the current language, "French" when
// the system's UI culture is French, else "English"; settable.
using System.Globalization;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public static string CurrentLanguage { get; set; } =
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? "French" : "English";
    }
}
