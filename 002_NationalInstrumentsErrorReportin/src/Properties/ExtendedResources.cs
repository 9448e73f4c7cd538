/*
 * Splits the EVRABEX_LEGAL_TEXT resource at its "{0}" markers so the legal text before and after
 * the placeholder can be shown separately. Each property re-splits the resource on every read.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.ErrorReporting.ReporterDialog.Properties;

[SuppressMessage("Naming", "CA1724:Type names should not match namespaces", Justification = "This existed before NRT annotations")]
public static class ExtendedResources
{
    /// <summary>
    /// Text before the first {0} in EVRABEX_LEGAL_TEXT: "A {0} B" gives "A ".
    /// </summary>
    public static string LegalTextHeader
    {
        get
        {
            string[] legalText = Resources.EVRABEX_LEGAL_TEXT.Split(new[] { "{0}" }, StringSplitOptions.None);
            if (legalText.Length == 0)
            {
                return string.Empty;
            }
            return legalText[0];
        }
    }

    /// <summary>
    /// Text between the first and second {0}: "A {0} B {0} C" gives " B ", and text with no {0}
    /// gives an empty string.
    /// </summary>
    public static string LegalTextEnd
    {
        get
        {
            string[] legalText = Resources.EVRABEX_LEGAL_TEXT.Split(new[] { "{0}" }, StringSplitOptions.None);
            if (legalText.Length <= 1)
            {
                return string.Empty;
            }
            return legalText[1];
        }
    }
}
