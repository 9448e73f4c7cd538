/*
 * Converts between ErrorReportingState and a checkbox's bool for WPF binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    /// <summary>
    /// Binds the checkbox to ErrorReportingState: checked is Enabled, unchecked is Disabled.
    /// </summary>
    public class ErrorReportingStateToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // None, Disabled, or a value that isn't a state all read as unchecked.
            return value is ErrorReportingState state && state == ErrorReportingState.Enabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true maps to Enabled; false or null gives Disabled.
            return value is true ? ErrorReportingState.Enabled : ErrorReportingState.Disabled;
        }
    }
}
