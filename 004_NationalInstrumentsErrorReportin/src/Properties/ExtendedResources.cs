using System;

namespace NationalInstruments.ErrorReporting.SettingsDialog.Properties
{
    public static class ExtendedResources
    {
        public static string LegalTextHeader
        {
            get
            {
                // Splits around the "{0}" placeholder; the header is the text before it.
                var htmlDisplayHelpers = Resources.SETTINGS_URL_BODY.Split(new[] { "{0}" }, StringSplitOptions.None);
                return htmlDisplayHelpers.Length > 0 ? htmlDisplayHelpers[0] : string.Empty;
            }
        }

        public static string LegalTextEnd
        {
            get
            {
                var htmlDisplayHelpers = Resources.SETTINGS_URL_BODY.Split(new[] { "{0}" }, StringSplitOptions.None);
                // Empty when the placeholder is absent; text after a second placeholder is
                // dropped.
                return htmlDisplayHelpers.Length > 1 ? htmlDisplayHelpers[1] : string.Empty;
            }
        }

    }
}
