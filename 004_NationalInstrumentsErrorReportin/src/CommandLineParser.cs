using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
namespace NationalInstruments.ErrorReporting.SettingsDialog
{
  
    /// <summary>
    /// Turns launcher arguments into CommandLineParameters. The display language comes from
    /// -locale, then the current UI culture, then English.
    /// </summary>
    public class CommandLineParser : ICommandLineParser
    {
        private const string CommandLineOptionPrefix = "-";
        private const string InstallerLaunchedOption = CommandLineOptionPrefix + "installerlaunched";
        private const string LocaleOption = CommandLineOptionPrefix + "locale";
        private const string UninstallingOption = CommandLineOptionPrefix + "uninstalling";
        private const string SilentOption = CommandLineOptionPrefix + "silent";

        /// <summary>
        ///     Just some language that is supported in the Reporter that we fall back on if we don't have a supported lang match.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> _countryLangMap =
            new Dictionary<string, string>
            {
                { "de", "de-DE" },
                { "en", "en-US" },
                { "fr", "fr-FR" },
                { "ja", "ja-JP" },
                { "ko", "ko-KR" }
            };

        private static readonly string[] _culturesToDisplayChinese = ["zh-CN", "zh-Hans", "zh-CHS"];

        // These come from the windows LANGID list. Corrollate what we get from the launcher to what we actually want to use.
        // The conversions here: http://msdn.microsoft.com/en-us/library/windows/desktop/dd318693.aspx
        private static readonly IReadOnlyDictionary<long, string> _intLangMap = new Dictionary<long, string>
        {
            { 2052, "zh-Hans" },
            { 7, "de-DE" },
            { 9, "en-US" },
            { 12, "fr-FR" },
            { 17, "ja-JP" },
            { 18, "ko-KR" }
        };

        private readonly CultureInfo _currentCulture;

        /// <summary>
        ///     Constructs a command line parser with the current UI culture.
        /// </summary>
        public CommandLineParser() : this(CultureInfo.CurrentUICulture) { }

        /// <summary>
        ///     Constructs a command line parser with the specified culture.
        /// </summary>
        /// <param name="currentCulture">The current culture.</param>
        public CommandLineParser(CultureInfo currentCulture)
        {
            _currentCulture = currentCulture;
        }

        /// <summary>
        /// args must not be null. Unknown arguments are ignored.
        /// </summary>
        public CommandLineParameters ProcessCommandLine(string[] args)
        {
            string langString = null;
            var installerLaunched = false;
            var uninstalling = false;
            var silent = false;

            // Flags match only exact, case-sensitive text. Their order and any repeats make no
            // difference.
            if (args.Contains(InstallerLaunchedOption))
            {
                installerLaunched = true;
            }

            if (args.Contains(UninstallingOption))
            {
                uninstalling = true;
            }

            if (args.Contains(SilentOption))
            {
                silent = true;
            }

            // Only the first -locale counts. If -locale is the last argument, it has no value and
            // is ignored.
            var localeIndex = Array.FindIndex(args, arg => arg == LocaleOption);
            if (localeIndex != -1 && localeIndex < args.Length - 1)
            {
                var value = args[localeIndex + 1];
                // Trailing commas are removed, so "7," is read as 7.
                value = value.TrimEnd(',');
                try
                {
                    // A value like "7" becomes de-DE. A number missing from the map, such as 1033,
                    // gives null and falls back. Text that is not a number, or is too large for
                    // Int32, throws and is swallowed below.
                    var localeVal = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    langString = GetLangString(localeVal);
                }
                catch
                {
                } // If we couldn't parse the argument, langString will be null so we'll just go with the default lang.
            }

            return new CommandLineParameters
            {
                InstallerLaunched = installerLaunched,
                Uninstalling = uninstalling,
                Silent = silent,
                CultureInfo = GetCultureInfo(langString)
            };
        }

        private string GetLangString(int key)
        {
            return _intLangMap.ContainsKey(key) ? _intLangMap[key] : null;
        }

        private CultureInfo GetCultureInfo(string langString)
        {
            // A language chosen on the command line wins when it is one of the mapped cultures.
            if (langString != null && _intLangMap.Values.Contains(langString))
            {
                return new CultureInfo(langString);
            }

            // Otherwise the two-letter code of the current UI culture selects a supported culture.
            // For example, fr-CA becomes fr-FR.
            if (_countryLangMap.ContainsKey(_currentCulture.TwoLetterISOLanguageName))
            {
                return new CultureInfo(_countryLangMap[_currentCulture.TwoLetterISOLanguageName]);
            }

            // Only the listed Simplified Chinese names choose Chinese. Other zh cultures, such as
            // zh-TW, fall through to English.
            if (_culturesToDisplayChinese.Contains(_currentCulture.Name))
            {
                return new CultureInfo("zh-Hans");
            }

            return new CultureInfo("en-US");
        }
    }
}
