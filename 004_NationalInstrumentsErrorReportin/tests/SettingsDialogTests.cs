/*
 * Tests the settings dialog's parser, the launcher's decisions, reading and writing the JSON and
 * legacy INI configuration, and the view model. Fakes replace parsing, dialog display,
 * configuration storage, the file system and process start, and each records what it was asked so
 * the tests can compare calls and writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using NationalInstruments.ErrorReporting.SettingsDialog;
using Newtonsoft.Json.Linq;
using Xunit;

public class SettingsDialogTests
{
    private static CommandLineParameters Parse(string current, params string[] args)
        => new CommandLineParser(new CultureInfo(current)).ProcessCommandLine(args);

    [Fact]
    public void ParserReadsTheFlags()
    {
        var parameters = Parse("en-US", "app.exe", "-silent", "-installerlaunched");
        Assert.True(parameters.Silent);
        Assert.True(parameters.InstallerLaunched);
        Assert.False(parameters.Uninstalling);
        // A flag is read even as the first argument, where the other call passes the program name.
        Assert.True(Parse("en-US", "-uninstalling").Uninstalling);
    }

    /// <summary>
    /// Each row gives the current culture, the -locale value and the expected culture. The trailing
    /// comma in 17, is tolerated, and 1033 under fr-CA and an empty value under zh-TW fall back to
    /// fr-FR and en-US.
    /// </summary>
    [Theory]
    [InlineData("en-US", "7", "de-DE")]
    [InlineData("en-US", "17,", "ja-JP")]
    [InlineData("fr-CA", "1033", "fr-FR")]
    [InlineData("zh-CN", "x", "zh-Hans")]
    [InlineData("zh-TW", "", "en-US")]
    public void ParserMapsTheLocaleOrFallsBack(string current, string locale, string expected)
    {
        Assert.Equal(expected, Parse(current, "-locale", locale).CultureInfo.Name);
    }

    /// <summary>
    /// Ignores the arguments and returns the parameters it was built with.
    /// </summary>
    private sealed class FakeParser(CommandLineParameters parameters) : ICommandLineParser
    {
        public CommandLineParameters ProcessCommandLine(string[] args) => parameters;
    }

    /// <summary>
    /// Records each dialog shown with its checkbox state and requireUserResponse, and always
    /// answers with Disabled selected and the given success value.
    /// </summary>
    private sealed class FakeStrategy(bool? successful) : IErrorReportingDialogStrategy
    {
        public List<(ErrorReportingState, bool)> Shown = new();
        public ErrorReportingDialogResult ShowErrorReportingSettingsDialog(ErrorReportingState checkboxState, bool requireUserResponse, CommandLineParameters commandLineParameters)
        {
            Shown.Add((checkboxState, requireUserResponse));
            return new ErrorReportingDialogResult { DialogSuccessful = successful, SelectedErrorReportingState = ErrorReportingState.Disabled };
        }
    }

    /// <summary>
    /// Returns fixed saved and legacy states and records every state written.
    /// </summary>
    private sealed class FakeConfiguration(ErrorReportingState saved, ErrorReportingState legacy) : IErrorReportingConfiguration
    {
        public List<ErrorReportingState> Written = new();
        public string GetConfigurationFilePath() => "settings.json";
        public string GetLegacyConfigurationFilePath() => "nierserver.ini";
        public ErrorReportingState GetErrorReportingState() => saved;
        public ErrorReportingState GetLegacyErrorReportingState() => legacy;
        public void SetErrorReportingState(ErrorReportingState errorReportingState) => Written.Add(errorReportingState);
    }

    /// <summary>
    /// Runs one launch with new fakes and returns them for inspection; the dialog reports success
    /// unless told otherwise.
    /// </summary>
    private static (FakeStrategy, FakeConfiguration) Launch(CommandLineParameters parameters, ErrorReportingState saved, ErrorReportingState legacy, bool? successful = true)
    {
        var strategy = new FakeStrategy(successful);
        var configuration = new FakeConfiguration(saved, legacy);
        new ErrorReportingDialogLauncher(new FakeParser(parameters), strategy, configuration).Launch();
        return (strategy, configuration);
    }

    [Fact]
    public void LauncherFollowsItsRules()
    {
        // When uninstalling, the launcher neither shows the dialog nor writes.
        var (strategy, configuration) = Launch(new CommandLineParameters { Uninstalling = true }, ErrorReportingState.None, ErrorReportingState.None);
        Assert.Empty(strategy.Shown);
        Assert.Empty(configuration.Written);

        (strategy, configuration) = Launch(new CommandLineParameters { InstallerLaunched = true }, ErrorReportingState.None, ErrorReportingState.None);
        Assert.Empty(strategy.Shown);
        Assert.Equal(new[] { ErrorReportingState.Enabled }, configuration.Written);

        (strategy, configuration) = Launch(new CommandLineParameters { InstallerLaunched = true }, ErrorReportingState.None, ErrorReportingState.Disabled);
        Assert.Equal(new[] { (ErrorReportingState.Enabled, true) }, strategy.Shown);
        Assert.Equal(new[] { ErrorReportingState.Disabled }, configuration.Written);

        (strategy, configuration) = Launch(new CommandLineParameters(), ErrorReportingState.Disabled, ErrorReportingState.None, successful: false);
        Assert.Equal(new[] { (ErrorReportingState.Disabled, false) }, strategy.Shown);
        Assert.Empty(configuration.Written);

        (strategy, _) = Launch(new CommandLineParameters(), ErrorReportingState.None, ErrorReportingState.None);
        Assert.Equal(new[] { (ErrorReportingState.Enabled, true) }, strategy.Shown);
    }

    private sealed class FakeFileSystem : IFileSystemAdapter
    {
        public Dictionary<string, string> Files = new();
        /// <summary>
        /// Reading a path that was never written throws FileNotFoundException, as File.ReadAllText
        /// does for a missing file.
        /// </summary>
        public string ReadFile(string path) => Files.TryGetValue(path, out var text) ? text : throw new FileNotFoundException(path);
        public void WriteFile(string path, string contents) => Files[path] = contents;
    }

    /// <summary>
    /// A missing NIER section and text that isn't valid JSON both read as None.
    /// </summary>
    [Theory]
    [InlineData("{\"NIER\":{\"Enabled\":true}}", ErrorReportingState.Enabled)]
    [InlineData("{\"NIER\":{\"Enabled\":false}}", ErrorReportingState.Disabled)]
    [InlineData("{\"Other\":1}", ErrorReportingState.None)]
    [InlineData("{not json", ErrorReportingState.None)]
    public void ConfigurationReadsTheSavedState(string json, ErrorReportingState expected)
    {
        var files = new FakeFileSystem();
        var configuration = new ErrorReportingConfiguration(files);
        files.Files[configuration.GetConfigurationFilePath()] = json;
        Assert.Equal(expected, configuration.GetErrorReportingState());
    }

    [Fact]
    public void ConfigurationWritesEnabledAndKeepsOtherSettings()
    {
        var files = new FakeFileSystem();
        var configuration = new ErrorReportingConfiguration(files);
        string path = configuration.GetConfigurationFilePath();
        // Whether the real file existed beforehand decides the cleanup below.
        bool existed = File.Exists(path);
        try
        {
            files.Files[path] = "{\"Other\":1}";
            configuration.SetErrorReportingState(ErrorReportingState.Enabled);
            var written = JObject.Parse(files.Files[path]);
            // The unrelated Other setting survives the write alongside NIER.Enabled.
            Assert.Equal(1, (int)written["Other"]);
            Assert.True((bool)written["NIER"]["Enabled"]);

            configuration.SetErrorReportingState(ErrorReportingState.Disabled);
            Assert.False((bool)JObject.Parse(files.Files[path])["NIER"]["Enabled"]);
        }
        finally
        {
            // The configuration creates the real file when it is missing.
            if (!existed) File.Delete(path);
        }
    }

    /// <summary>
    /// The all-dialogs key is read case-insensitively, and the four separate keys together also
    /// mean Enabled. Auto-send alone means Disabled, the key under another section means Disabled,
    /// and an unparseable file means None.
    /// </summary>
    [Theory]
    [InlineData("[NIER]\nNIERAutoSendAndSuppressAllDialogs=TRUE", ErrorReportingState.Enabled)]
    [InlineData("[NIER]\nNIERFatalAutoSend=true\nNIERShowFatalDialog=false\nNIERNonFatalAutoSend=true\nNIERShowNonFatalDialogOnExit=false", ErrorReportingState.Enabled)]
    [InlineData("[NIER]\nNIERFatalAutoSend=true\nNIERNonFatalAutoSend=true", ErrorReportingState.Disabled)]
    [InlineData("[Other]\nNIERAutoSendAndSuppressAllDialogs=true", ErrorReportingState.Disabled)]
    [InlineData("[", ErrorReportingState.None)]
    public void ConfigurationReadsTheLegacyIni(string ini, ErrorReportingState expected)
    {
        var files = new FakeFileSystem();
        var configuration = new ErrorReportingConfiguration(files);
        files.Files[configuration.GetLegacyConfigurationFilePath()] = ini;
        Assert.Equal(expected, configuration.GetLegacyErrorReportingState());
    }

    private sealed class FakeProcessStrategy : IProcessStrategy
    {
        public bool UseShellExecute { get; set; }
        public string Started;
        public void StartProcess(string fileName) => Started = fileName;
    }

    [Fact]
    public void ViewModelNotifiesOnlyOnChangeAndOpensLinksThroughTheShell()
    {
        var process = new FakeProcessStrategy();
        var viewModel = new SettingsDialogViewModel(ErrorReportingState.Enabled, requireUserResponse: true, process);
        var changes = new List<string>();
        viewModel.PropertyChanged += (_, e) => changes.Add(e.PropertyName);

        // The view model starts at Enabled, so setting Enabled again raises nothing and only the
        // change to Disabled notifies.
        viewModel.ErrorReportingState = ErrorReportingState.Enabled;
        viewModel.ErrorReportingState = ErrorReportingState.Disabled;
        viewModel.NavigateTo("https://example.com/privacy");

        Assert.Equal(new[] { nameof(SettingsDialogViewModel.ErrorReportingState) }, changes);
        // Requiring a user response disables the close button.
        Assert.False(viewModel.CloseButtonEnabled);
        Assert.True(process.UseShellExecute);
        Assert.Equal("https://example.com/privacy", process.Started);
    }
}
