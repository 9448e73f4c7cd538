/*
 * Splits the SETTINGS_URL_BODY resource text at its "{0}" placeholders. LegalTextHeader is the
 * part before the first placeholder, and LegalTextEnd is the part right after it. Example: "A {0}
 * B" gives "A " and " B". Text with no placeholder gives the whole text as the header and an empty
 * end.
 */
using System;

namespace NationalInstruments.ErrorReporting.SettingsDialog.Properties
{
    public static class ExtendedResources
    {
        public static string LegalTextHeader
        {
            get
            {
                var legalText = Resources.SETTINGS_URL_BODY.Split(new[] { "{0}" }, StringSplitOptions.None);
                return legalText.Length > 0 ? legalText[0] : string.Empty;
            }
        }

        public static string LegalTextEnd
        {
            get
            {
                var legalText = Resources.SETTINGS_URL_BODY.Split(new[] { "{0}" }, StringSplitOptions.None);
                return legalText.Length > 1 ? legalText[1] : string.Empty;
            }
        }

    }
}
