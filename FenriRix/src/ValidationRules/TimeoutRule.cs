/*
 * Accepts a timeout only when it converts to a positive Int32; zero, negatives and unconvertible
 * input all get the localized "CommunicationSetup_InvalidFormat" message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using FenriRix.Utilities;

namespace FenriRix.ValidationRules
{
    public class TimeoutRule : ValidationRule
    {
        public override ValidationResult Validate( object value, CultureInfo cultureInfo ) {
            try {
                // Convert.ToInt32 maps null to 0, rejected here, and throws on strings like "1.5"
                // or values beyond the Int32 range, which the catch handles.
                if( Convert.ToInt32( value ) <= 0 ) {
                    return new ValidationResult(false, CultureManager.GetLocalizedString("CommunicationSetup_InvalidFormat"));
                }
            }
            catch( Exception ) {
                return new ValidationResult(false, CultureManager.GetLocalizedString("CommunicationSetup_InvalidFormat"));
            }

            return new ValidationResult( true, null );
        }
    }
}
