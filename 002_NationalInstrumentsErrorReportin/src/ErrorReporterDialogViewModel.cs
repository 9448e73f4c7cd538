/*
 * Turns the parsed parameters into display text for the dialog, replacing blank values with
 * resource placeholders, and opens links through an IProcessStrategy. The version, name and
 * identifier labels are formatted once in the constructor, while ContentText is rebuilt on each
 * read.
 */
using System.Globalization;

namespace NationalInstruments.ErrorReporting.ReporterDialog;

public class ErrorReporterDialogViewModel
{
    private readonly IProcessStrategy _processStrategy;

    private readonly CommandLineParameters _parameters;

    public string ContentText
    {
        get
        {
            // Null, empty or whitespace-only product names show UNKNOWN_PRODUCT instead.
            var name =
                string.IsNullOrWhiteSpace(_parameters.ProductName) ?
                    Properties.Resources.UNKNOWN_PRODUCT :
                    _parameters.ProductName;

            return string.Format(
                CultureInfo.InvariantCulture,
                Properties.Resources.CONTENT_TEXT,
                name);
        }
    }

    public string ProductVersion { get; set; }

    public string ReportName { get; set; }

    public string ReportIdentifier { get; set; }

    /// <summary>
    /// Null or whitespace-only directories become an empty string; other values pass through
    /// unchanged.
    /// </summary>
    public string ReportDirectory => string.IsNullOrWhiteSpace(_parameters.ReportDirectory) ? string.Empty : _parameters.ReportDirectory;

    public ErrorReporterDialogViewModel(CommandLineParameters parameters)
        : this(parameters, new ProcessStrategy())
    {
    }

    public ErrorReporterDialogViewModel(CommandLineParameters parameters, IProcessStrategy processStrategy)
    {
        _processStrategy = processStrategy;
        _parameters = parameters;

        // Each label is formatted with its own resource pattern, and a blank value shows UNKNOWN,
        // so an empty version gives PRODUCT_VERSION filled with UNKNOWN.
        ProductVersion = string.Format(
            CultureInfo.InvariantCulture,
            Properties.Resources.PRODUCT_VERSION,
            string.IsNullOrWhiteSpace(_parameters.ProductVersion) ? Properties.Resources.UNKNOWN : _parameters.ProductVersion);

        ReportIdentifier = string.Format(
            CultureInfo.InvariantCulture,
            Properties.Resources.REPORT_ID,
            string.IsNullOrWhiteSpace(_parameters.ReportIdentifier) ? Properties.Resources.UNKNOWN : _parameters.ReportIdentifier);

        ReportName = string.Format(
            CultureInfo.InvariantCulture,
            Properties.Resources.REPORT_NAME,
            string.IsNullOrWhiteSpace(_parameters.ReportName) ? Properties.Resources.UNKNOWN : _parameters.ReportName);
    }

    public void NavigateTo(string absoluteUri)
    {
        // Set on each call so the shell opens the URI; without shell execution, Process.Start
        // would try to run the URI as a program file.
        _processStrategy.UseShellExecute = true;
        _processStrategy.StartProcess(absoluteUri);
    }
}
