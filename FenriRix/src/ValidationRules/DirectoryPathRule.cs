/*
 * Validates bound text as a directory path, accepting an existing directory or a rooted path that
 * Path.GetFullPath can resolve, and otherwise reporting the localized
 * "NewProject_InvalidDirectory" message.
 */
using System;
using System.IO;
using System.Windows.Controls;
using FenriRix.Utilities;

namespace FenriRix.ValidationRules {
    public class DirectoryPathRule:ValidationRule {
        public DirectoryPathRule() {
        }

        public override ValidationResult Validate( object value, System.Globalization.CultureInfo cultureInfo ) {
            try {
                // An existing directory passes at once; otherwise GetFullPath throws on null,
                // empty or malformed input, which the catch turns into an invalid result, and a
                // relative path like "data" fails IsPathRooted.
                bool isValid = Directory.Exists( value as string ) ||
                               (!string.IsNullOrEmpty( Path.GetFullPath( value as string ) ) &&
                                Path.IsPathRooted( value as string ));
                return isValid
                    ? new ValidationResult( true, null )
                    : new ValidationResult( false, CultureManager.GetLocalizedString("NewProject_InvalidDirectory"));
            }
            catch( Exception ) {
                return new ValidationResult(false, CultureManager.GetLocalizedString("NewProject_InvalidDirectory"));
            }
        }
    }
}
