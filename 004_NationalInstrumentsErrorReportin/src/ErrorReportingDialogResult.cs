/*
 * Carries the outcome of one dialog run: a nullable success flag and the chosen state. Two results
 * are equal only when both flags match, including null, and both states match. The hash combines
 * the same two fields so that it agrees with Equals.
 */
using System;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public struct ErrorReportingDialogResult
    {
        public Boolean? DialogSuccessful;
        public ErrorReportingState SelectedErrorReportingState;

        public override bool Equals(object obj)
        {
            if(obj is ErrorReportingDialogResult rhs)
            {
                return DialogSuccessful == rhs.DialogSuccessful && SelectedErrorReportingState == rhs.SelectedErrorReportingState;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(DialogSuccessful, SelectedErrorReportingState);
        }

        public static bool operator ==(ErrorReportingDialogResult left, ErrorReportingDialogResult right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ErrorReportingDialogResult left, ErrorReportingDialogResult right)
        {
            return !(left == right);
        }
    }
}
