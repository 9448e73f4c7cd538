using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace NationalInstruments.ErrorReporting.ReporterDialog
{
    // Purposely not CLS-Compliant.
    // Since we don't expect our runners to write scripts against this,
    // making this CLS-Compliant would make our code complicated because
    // we would have to explicitly specify all the types as CLS-Compliant.
    // However, FXCop considers un-CLS compliant types in CLS-Compliant as
    // a warning. So we suppress that warning here.
    #pragma warning disable 3001

    public struct CommandLineParameters
    {
        /// <summary>
        /// Public fields, so a default instance has every string and the CultureInfo null.
        /// CommandLineParser always fills the strings, with an empty string at least.
        /// </summary>
        public string ProductName;

        public string ProductVersion;

        public string ReportIdentifier;

        public string ReportName;

        public string ReportDirectory;

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "CultureInfo is not a collection")]
        public CultureInfo CultureInfo;

        /// <summary>
        /// Every string compares case-sensitively except ReportDirectory, which ignores case.
        /// Cultures compare through CultureInfo.Equals.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is CommandLineParameters other)
            {
                return string.Equals(ProductName, other.ProductName, StringComparison.InvariantCulture) &&
                        string.Equals(ProductVersion, other.ProductVersion, StringComparison.InvariantCulture) &&
                        string.Equals(ReportIdentifier, other.ReportIdentifier, StringComparison.InvariantCulture) &&
                        string.Equals(ReportName, other.ReportName, StringComparison.InvariantCulture) &&
                        string.Equals(ReportDirectory, other.ReportDirectory, StringComparison.InvariantCultureIgnoreCase) &&
                        EqualityComparer<CultureInfo>.Default.Equals(CultureInfo, other.CultureInfo);
            }

            return false;
        }

        /// <summary>
        /// Only four fields feed the hash, so instances differing only in product name or version
        /// share a hash. ReportDirectory is hashed ignoring case, as Equals compares it.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(ReportIdentifier, ReportName, StringComparer.InvariantCultureIgnoreCase.GetHashCode(ReportDirectory ?? string.Empty), CultureInfo);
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

    #pragma warning restore 3001
}
