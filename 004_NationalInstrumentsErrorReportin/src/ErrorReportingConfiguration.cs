/*
 * Reads and writes an on/off error-reporting setting kept in a JSON settings file under the common
 * application data folder. It also derives an equivalent state from an older INI-style file under
 * the local application data folder. File reads and JSON writes go through the injected adapter,
 * but creating a missing JSON file uses System.IO directly. The public getters and the setter
 * swallow exceptions: reads fall back to ErrorReportingState.None, and failed writes are dropped
 * without notice. Setting the state reads the whole JSON document, changes NIER.Enabled and writes
 * the document back indented, so other keys survive.
 */
namespace NationalInstruments.ErrorReporting.SettingsDialog;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.IO;

/// <inheritdoc/>
public class ErrorReportingConfiguration : IErrorReportingConfiguration
{
    private const string WindowsConfigurationSubPath = @"National Instruments\UDC\settings.json";
    private const string LegacyNierConfigurationSubPath = @"National Instruments\NI Error Reporting\nierserver.ini";

    private readonly IFileSystemAdapter _fileSystemAdapter;
    /// <summary>
    /// Both paths are resolved once per instance from the current machine's special folders, and
    /// the path getters return these fixed values.
    /// </summary>
    private readonly string _windowsConfigurationPath = System.IO.Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), WindowsConfigurationSubPath);
    private readonly string _legacyNierConfigurationPath = System.IO.Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LegacyNierConfigurationSubPath);

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorReportingConfiguration"/> class.
    /// </summary>
    public ErrorReportingConfiguration() : this(new FileSystemAdapter())
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorReportingConfiguration"/> class using the specified file system adapter.
    /// </summary>
    /// <param name="fileSystemAdapter">
    /// The file system adapter used to read and write the configuration file.
    /// </param>
    public ErrorReportingConfiguration(IFileSystemAdapter fileSystemAdapter)
    {
        _fileSystemAdapter = fileSystemAdapter;
    }

    /// <inheritdoc/>
    public string GetConfigurationFilePath()
    {
        return _windowsConfigurationPath;
    }

    /// <inheritdoc/>
    public string GetLegacyConfigurationFilePath()
    {
        return _legacyNierConfigurationPath;
    }

    /// <inheritdoc/>

    public ErrorReportingState GetErrorReportingState()
    {
        try
        {
            // A document that deserializes to null, such as the literal null, skips the checks and
            // yields None.
            dynamic deserializedSettingsJson = Newtonsoft.Json.JsonConvert.DeserializeObject(_fileSystemAdapter.ReadFile(this.GetConfigurationFilePath()));
            if (deserializedSettingsJson != null)
            {
                // For {"NIER":{"Enabled":true}} this yields true and Enabled. If NIER is absent,
                // indexing the null result throws, and the catch turns that into None. Any value
                // other than true or false also ends in None.
                var nierEnabled = deserializedSettingsJson["NIER"]["Enabled"];
                if (nierEnabled == true)
                {
                    return ErrorReportingState.Enabled;
                }
                else if (nierEnabled == false)
                {
                    return ErrorReportingState.Disabled;
                }
            }
        }
        catch
        {
            // do not do anything
        }

        return ErrorReportingState.None;
    }

    /// <summary>
    /// Enabled means the legacy file asks for fully silent auto-send. Any exception, including one
    /// from reading the file or parsing a header, gives None.
    /// </summary>
    public ErrorReportingState GetLegacyErrorReportingState()
    {
        try
        {
            return this.IsLegacyNierConfiguredForAutoSend()
                ? ErrorReportingState.Enabled
                : ErrorReportingState.Disabled;
        }
        catch
        {
            return ErrorReportingState.None;
        }
    }

    /// <inheritdoc/>
    public void SetErrorReportingState(ErrorReportingState errorReportingState)
    {
        // None stands for an unknown state and is never written, so the file is left untouched.
        if (errorReportingState == ErrorReportingState.None)
        {
            return;
        }

        try
        {
            var configurationFilePath = this.GetConfigurationFilePath();

            // create config file if it does not exist
            CreateConfigurationFileIfNotExist(configurationFilePath);

            // save error reporting state
            dynamic deserializedSettingsJson = Newtonsoft.Json.JsonConvert.DeserializeObject(_fileSystemAdapter.ReadFile(configurationFilePath));
            // A file holding JSON null is not rewritten.
            if (deserializedSettingsJson != null)
            {
                if (errorReportingState == ErrorReportingState.Enabled)
                {
                    this.WriteNierEnabledValue(deserializedSettingsJson, true);
                }
                else
                {
                    this.WriteNierEnabledValue(deserializedSettingsJson, false);
                }

                string newJsonString = Newtonsoft.Json.JsonConvert.SerializeObject(deserializedSettingsJson, Formatting.Indented);
                _fileSystemAdapter.WriteFile(configurationFilePath, newJsonString);
            }
        }
        catch
        {
            // do not do anything
        }
    }

    private static void CreateConfigurationFileIfNotExist(string filePath)
    {
        try
        {
            // An existing file is left as it is. If it is not valid JSON, the later deserialize
            // throws and the caller writes nothing.
            if (!File.Exists(filePath))
            {
                var folderPath = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrWhiteSpace(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Disposing the created stream releases the handle before WriteAllText opens the
                // file. The "{}" content makes the caller's read return an empty object that can
                // take a NIER key.
                File.Create(filePath).Dispose();
                File.WriteAllText(filePath, "{}");
            }
        }
        catch
        {
            // do not do anything
        }
    }

    private void WriteNierEnabledValue(dynamic settingsJson, bool value)
    {
        try
        {
            // When NIER exists, only Enabled is set, so sibling keys inside NIER are kept. When
            // NIER is absent, indexing null throws, and the catch replaces NIER with an object
            // holding only Enabled.
            settingsJson["NIER"]["Enabled"] = value;
        }
        catch
        {
            var nierObject = value ? @"{ ""Enabled"": true }" : @"{ ""Enabled"": false }";
            settingsJson["NIER"] = JObject.Parse(nierObject);
        }
    }

    private bool IsLegacyNierConfiguredForAutoSend()
    {
        using var reader = new StringReader(_fileSystemAdapter.ReadFile(GetLegacyConfigurationFilePath()));
        string? line;
        var currentSection = string.Empty;
        var fatalAutoSend = false;
        // The defaults assume dialogs are shown and auto-send is off, so missing keys count
        // against Enabled.
        var showFatalDialog = true;
        var nonFatalAutoSend = false;
        var showNonFatalDialogOnExit = true;
        var autoSendAndSuppressAllDialogs = false;

        while ((line = reader.ReadLine()) is not null)
        {
            line = line.Trim();
            if (line.StartsWith('['))
            {
                // "[NIER]" becomes "NIER". A lone "[" gives an invalid range and throws, which the
                // caller turns into None.
                currentSection = line[1..^1];
                continue;
            }

            // The comparison is ordinal and case-sensitive, so keys under "[nier]" are ignored.
            if (!string.Equals(currentSection, "NIER"))
            {
                continue;
            }

            // Splitting with a limit of 2 keeps any '=' inside the value. Blank lines and lines
            // without '=' are skipped.
            var keyValue = line.Split('=', 2, StringSplitOptions.None);
            if (keyValue.Length != 2)
            {
                continue;
            }

            var key = keyValue[0].Trim();
            var value = keyValue[1].Trim();

            // Unknown keys are ignored, and for a repeated key the last one wins.
            switch (key)
            {
                case "NIERShowFatalDialog":
                    showFatalDialog = this.ParseBoolean(value);
                    break;
                case "NIERFatalAutoSend":
                    fatalAutoSend = this.ParseBoolean(value);
                    break;
                case "NIERShowNonFatalDialogOnExit":
                    showNonFatalDialogOnExit = this.ParseBoolean(value);
                    break;
                case "NIERNonFatalAutoSend":
                    nonFatalAutoSend = this.ParseBoolean(value);
                    break;
                case "NIERAutoSendAndSuppressAllDialogs":
                    autoSendAndSuppressAllDialogs = this.ParseBoolean(value);
                    break;
            }
        }

        // NIERAutoSendAndSuppressAllDialogs=True alone gives true. Otherwise all four keys are
        // needed: FatalAutoSend=True, ShowFatalDialog=False, NonFatalAutoSend=True and
        // ShowNonFatalDialogOnExit=False.
        return autoSendAndSuppressAllDialogs || (
            fatalAutoSend &&
            !showFatalDialog &&
            nonFatalAutoSend &&
            !showNonFatalDialogOnExit);
    }

    private bool ParseBoolean(string value)
    {
        // Matching ignores case, so "true" and "TRUE" count, while "1" or "yes" is false.
        return value.ToUpperInvariant().Equals("TRUE");
    }
}
