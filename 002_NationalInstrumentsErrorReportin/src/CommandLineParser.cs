/*
 * Turns the process's argument array into a CommandLineParameters value and picks the UI culture
 * for the dialog. ProcessCommandLine reads each option with GetArgumentValue, which takes the
 * token right after an exact option name. The locale value is first tried as an integer and looked
 * up in _intLangMap. GetCultureInfo then checks the result against that map's values, then the
 * Chinese list, then the constructor's culture, and ends at en-US. Options absent from the
 * arguments come back as empty strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NationalInstruments.ErrorReporting.ReporterDialog
{
    public class CommandLineParser : ICommandLineParser
    {
        /// <summary>
        /// Fallback only: maps the two-letter language of the constructor's culture to the specific
        /// culture used when no explicit locale matched, so fr-CA gives fr-FR.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> _countryLangMap = new Dictionary<string, string>
        {
            {"de", "de-DE"},
            {"en", "en-US"},
            {"fr", "fr-FR"},
            {"ja", "ja-JP"},
            {"ko", "ko-KR"}
        };

        // Following Zh-CN, Chinese (Simpified, PRC) (CHS: Chinese Simplified).  There isnt an eqvilent for CHT, which
        // is zh-TW and zh-HK.  HK uses zh-hant-HK, which is Chinese (Traditional).

        private static readonly string[] _culturesToDisplayChinese = [ "zh-CN", "zh-Hans", "zh-CHS" ];

        /// <summary>
        /// Numeric locale values map to culture names here, and a key not listed leaves the locale
        /// null. The values are also the only culture names that GetCultureInfo accepts directly
        /// from --locale.
        /// </summary>
        private static readonly IReadOnlyDictionary<long, string> _intLangMap = new Dictionary<long, string>
        {
            // See https://www.microsoft.com/resources/msdn/goglobal/default.mspx#_tools
            {2052, "zh-Hans"},
            {007, "de-DE"},
            {009, "en-US"},
            {012, "fr-FR"},
            {017, "ja-JP"},
            {018, "ko-KR"}
        };

        private const string CommandLineOptionPrefix = "--";

        private const string LocaleOption = CommandLineOptionPrefix + "locale";

        private const string ProductName = CommandLineOptionPrefix + "product-name";

        private const string ProductVersion = CommandLineOptionPrefix + "product-version";

        private const string ReportIdentifier = CommandLineOptionPrefix + "report-id";

        private const string ReportName = CommandLineOptionPrefix + "report-name";

        private const string ReportDirectory = CommandLineOptionPrefix + "report-dir";

        /// <summary>
        /// Consulted only after the --locale value fails to match, by the Chinese check and the
        /// two-letter fallback.
        /// </summary>
        private readonly CultureInfo _currentCulture;

        public CommandLineParser()
            : this(CultureInfo.CurrentUICulture)
        {
        }

        public CommandLineParser(CultureInfo currentCulture)
        {
            _currentCulture = currentCulture;
        }

        public CommandLineParameters ProcessCommandLine(string[] args)
        {
            var locale = GetArgumentValue(args, LocaleOption);

            try
            {
                // An empty, non-numeric or overflowing locale such as "de-DE" makes this throw, so
                // locale keeps its text. A number like 12 becomes "fr-FR", and an unlisted number
                // such as 99 becomes null.
                var key = Convert.ToInt32(locale, CultureInfo.InvariantCulture);
                locale = GetLangString(key);
            }
            catch
            {
                // Ignore the error as will try alternative culture parameters.
            }

            return new CommandLineParameters
            {
                ProductName = GetArgumentValue(args, ProductName),
                ProductVersion = GetArgumentValue(args, ProductVersion),
                ReportIdentifier = GetArgumentValue(args, ReportIdentifier),
                ReportName = GetArgumentValue(args, ReportName),
                ReportDirectory = GetArgumentValue(args, ReportDirectory),
                CultureInfo = GetCultureInfo(locale)
            };
        }

        private string? GetLangString(int key)
        {
            if(_intLangMap.ContainsKey(key))
            {
                return _intLangMap[key];
            }
            return null;
        }

        private static string GetArgumentValue(string[] args, string argument)
        {
            var value = string.Empty;
            // Exact, case-sensitive match on the first occurrence only; the value is the token
            // after it.
            var index = Array.FindIndex(args, (arg) => arg == argument);
            // An option that is missing, or that is the last token, yields an empty string.
            if (index >= 0 && index + 1 < args.Length)
            {
                value = args[index + 1];
                if (value.StartsWith(CommandLineOptionPrefix, StringComparison.Ordinal))
                {
                    // Some callers don't include the value following an argument, for instance:
                    // RunErrorReporterDialog.exe --product-name DevMgr --product-version --locale en-US --report-name

                    value = string.Empty;
                }
            }

            return value;
        }

        private CultureInfo GetCultureInfo(string? langString)
        {
            // Matching is exact and case-sensitive against _intLangMap's values, so "de-DE" is
            // honoured but "de" or "de-de" falls through.
            if(langString != null && _intLangMap.Values.Contains(langString))
            {
                return new CultureInfo(langString);
            }

            // Chinese is chosen if either the current culture or the requested locale is in the
            // Chinese list. On a zh-CN system, any locale that failed the check above, such as
            // "de", still gives zh-Hans.
            if ( _culturesToDisplayChinese.Contains (_currentCulture.Name) ||
                langString != null && _culturesToDisplayChinese.Contains(langString) )
            {
                return new CultureInfo("zh-Hans");
            }

            // Fallback mechanism in case custom culture isn't available or doesn't exist for a given locale
            if (_countryLangMap.ContainsKey(_currentCulture.TwoLetterISOLanguageName))
            {
                return new CultureInfo(_countryLangMap[_currentCulture.TwoLetterISOLanguageName]);
            }

            // Reached when neither the locale nor the current culture's language is known, e.g. a
            // current culture of es-ES.
            return new CultureInfo("en-US");
        }
    }
}
