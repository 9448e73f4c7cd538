/*
 * Tests the error reporter dialog's command-line parser, its view model and its launcher, with
 * fakes for process start, parsing and dialog display. Parse builds a parser for a chosen current
 * culture, so locale fallback can be checked without changing the thread's culture.
 */
using System.Globalization;
using System.Threading;
using NationalInstruments.ErrorReporting.ReporterDialog;
using Xunit;

public class ReporterDialogTests
{
    private static CommandLineParameters Parse(string currentCulture, params string[] args)
        => new CommandLineParser(new CultureInfo(currentCulture)).ProcessCommandLine(args);

    [Fact]
    public void ParserReadsEachOptionAndLeavesAMissingValueEmpty()
    {
        // --product-version is followed directly by another option, so its value is left empty.
        var parameters = Parse("en-US", "dialog.exe", "--product-name", "DevMgr", "--product-version", "--report-id", "42",
            "--report-name", "crash", "--report-dir", "/tmp/reports", "--locale", "fr-FR");
        Assert.Equal("DevMgr", parameters.ProductName);
        Assert.Equal(string.Empty, parameters.ProductVersion);
        Assert.Equal("42", parameters.ReportIdentifier);
        Assert.Equal("crash", parameters.ReportName);
        Assert.Equal("/tmp/reports", parameters.ReportDirectory);
        Assert.Equal("fr-FR", parameters.CultureInfo.Name);
        // An option at the end with no value after it is also empty.
        Assert.Equal(string.Empty, Parse("en-US", "dialog.exe", "--report-name").ReportName);
    }

    /// <summary>
    /// Each row gives the current culture, the --locale value and the culture the parser must
    /// choose. With 99, de-AT ends at de-DE; with an empty locale, sv-SE ends at en-US.
    /// </summary>
    [Theory]
    [InlineData("en-US", "7", "de-DE")]
    [InlineData("en-US", "2052", "zh-Hans")]
    [InlineData("de-AT", "99", "de-DE")]
    [InlineData("zh-CN", "", "zh-Hans")]
    [InlineData("en-US", "zh-CHS", "zh-Hans")]
    [InlineData("sv-SE", "", "en-US")]
    public void LocaleIsMappedOrFallsBack(string current, string locale, string expected)
    {
        Assert.Equal(expected, Parse(current, "dialog.exe", "--locale", locale).CultureInfo.Name);
    }

    private sealed class FakeProcessStrategy : IProcessStrategy
    {
        public bool UseShellExecute { get; set; }
        public string Started;
        public void StartProcess(string fileName) => Started = fileName;
    }

    [Fact]
    public void ViewModelFormatsTheTextsAndShowsUnknownForBlanks()
    {
        var culture = Thread.CurrentThread.CurrentUICulture;
        try
        {
            // The invariant UI culture fixes which resource texts the view model formats, and the
            // finally block restores the thread's culture for later tests.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
            var filled = new ErrorReporterDialogViewModel(new CommandLineParameters
            {
                ProductName = "DevMgr", ProductVersion = "1.2", ReportIdentifier = "42", ReportName = "crash", ReportDirectory = "/r"
            }, new FakeProcessStrategy());
            Assert.Equal("DevMgr encountered a problem and created an error report.", filled.ContentText);
            Assert.Equal("Version: 1.2", filled.ProductVersion);
            Assert.Equal("Report ID: 42", filled.ReportIdentifier);
            Assert.Equal("Report name: crash", filled.ReportName);
            Assert.Equal("/r", filled.ReportDirectory);

            // A product name of only a space counts as blank, and so do the fields left null.
            var blank = new ErrorReporterDialogViewModel(new CommandLineParameters { ProductName = " " }, new FakeProcessStrategy());
            Assert.StartsWith("An unknown product", blank.ContentText);
            Assert.Equal("Version: Unknown", blank.ProductVersion);
            Assert.Equal("Report name: Unknown", blank.ReportName);
            // A missing directory shows as empty, not as Unknown.
            Assert.Equal(string.Empty, blank.ReportDirectory);
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }

    [Fact]
    public void NavigateToStartsTheLinkThroughTheShell()
    {
        var process = new FakeProcessStrategy();
        // NavigateTo both sets UseShellExecute and starts the link through the strategy.
        new ErrorReporterDialogViewModel(new CommandLineParameters(), process).NavigateTo("https://example.com/privacy");
        Assert.True(process.UseShellExecute);
        Assert.Equal("https://example.com/privacy", process.Started);
    }

    /// <summary>
    /// Records the arguments it was given and returns a fixed result.
    /// </summary>
    private sealed class FakeParser : ICommandLineParser
    {
        public string[] Args;
        public CommandLineParameters ProcessCommandLine(string[] args)
        {
            Args = args;
            return new CommandLineParameters { ProductName = "parsed" };
        }
    }

    /// <summary>
    /// Keeps the parameters the launcher hands over.
    /// </summary>
    private sealed class FakeDialogStrategy : IErrorReporterDialogStrategy
    {
        public CommandLineParameters? Shown;
        public bool? ShowErrorReporterDialog(CommandLineParameters parameters)
        {
            Shown = parameters;
            return true;
        }
    }

    [Fact]
    public void LauncherHandsTheParsedCommandLineToTheDialog()
    {
        var parser = new FakeParser();
        var strategy = new FakeDialogStrategy();
        new ErrorReportingDialogLauncher(parser, strategy).Launch();
        // The launcher reads the process's own command-line arguments.
        Assert.Equal(System.Environment.GetCommandLineArgs(), parser.Args);
        Assert.Equal("parsed", strategy.Shown?.ProductName);
    }
}
