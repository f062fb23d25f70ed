using System;
using System.Globalization;
using System.Windows.Controls;
using FenriRix.Utilities;

namespace FenriRix.ValidationRules
{
    public class ParameterHexValueValidation : ValidationRule
    {
        public override ValidationResult Validate( object value, CultureInfo cultureInfo ) {
            try {
                int intVal; // not used, only needed for tryparse
                // HexNumber allows only hex digits and surrounding whitespace, with no "0x" prefix
                // or sign, and the value must fit in 32 bits: "FFFFFFFF" passes, while nine F
                // digits overflow and fail; a null value gives a null string, which TryParse
                // rejects.
                bool valid = int.TryParse( value?.ToString(), NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                    out intVal );
                return valid ? ValidationResult.ValidResult : new ValidationResult( false, "Illegal Characters: Must be a hexidecimal value" );

            }
            catch (Exception) {
                return new ValidationResult( false, "Illegal Characters: Must be a hexidecimal value" );
            }
        }
    }

    public class ParameterDecimalValueValidation : ValidationRule
    {
        public override ValidationResult Validate( object value, CultureInfo cultureInfo ) {
            try {
                double doubleVal; // not used, only needed for tryparse
                // This overload uses the current culture with Float and AllowThousands, so the
                // decimal separator depends on the culture and group separators, as in "1,000" for
                // a culture using commas, are accepted.
                bool valid = double.TryParse( value?.ToString(), out doubleVal );
                return valid ? ValidationResult.ValidResult : new ValidationResult( false, "Illegal Characters: Must be an integer or decimal value" );
            }
            catch( Exception ) {
                return new ValidationResult( false, "Illegal Characters: Must be an integer or decimal value" );
            }

        }
    }

    class SimulatedAnalogValueValidation : ValidationRule {
        public override ValidationResult Validate( object value, CultureInfo cultureInfo ) {
            try {
                Convert.ToDouble( value );
                return ValidationResult.ValidResult;
            }
            catch (Exception) {
                return new ValidationResult(false, CultureManager.GetLocalizedString("BlockProperties_IllegalSimulatedValue"));
            }
        }
    }
}
