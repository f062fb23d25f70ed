namespace FenriRix.Base
{
    /// <summary>
    /// Starts at 1, so default(ValueDisplayType) is 0, which is not a named member.
    /// </summary>
    public enum ValueDisplayType
    {
        SignedInteger = 1,
        UnsignedInteger,
        SignedDecimal,
        UnsignedDecimal,
        Hexadecimal,
        // Names used by the drive state engine and the program.
        RegularDecimal = UnsignedInteger,
        Decimal = SignedDecimal,
        DecimalPointSignedValue = SignedDecimal,
        DecimalPoint = UnsignedDecimal,
        HexLiteral = Hexadecimal
    };


}
