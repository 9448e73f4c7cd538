/*
 * Holds the options read from a command line (uninstall, installer-launched and silent flags plus
 * a display culture) as a value type. Equals, GetHashCode and the == and != operators agree, so
 * two instances are equal only when all four fields match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NationalInstruments.ErrorReporting.SettingsDialog
{
    public struct CommandLineParameters
    {
        public bool Uninstalling;
        public bool InstallerLaunched;
        public bool Silent;
        public CultureInfo CultureInfo;

        public override bool Equals(object obj)
        {
            if (obj is CommandLineParameters other)
            {
                if (Uninstalling == other.Uninstalling && InstallerLaunched == other.InstallerLaunched && Silent == other.Silent)
                {
                    // The default comparer treats two null cultures as equal and a null and a
                    // non-null culture as unequal.
                    return EqualityComparer<CultureInfo>.Default.Equals(CultureInfo, other.CultureInfo);
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same four fields that Equals compares, so equal values get equal hash
            // codes.
            return HashCode.Combine(Uninstalling, InstallerLaunched, Silent, CultureInfo);
        }

        public static bool operator ==(CommandLineParameters left, CommandLineParameters right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CommandLineParameters left, CommandLineParameters right)
        {
            return !(left == right);
        }
    }
}
