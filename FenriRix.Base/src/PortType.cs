namespace FenriRix.Base
{
    /// <summary>
    /// Input and output types are numbered explicitly, so the numbers stay fixed.
    /// </summary>
    public enum PortType
    {
        Unknown = 0, 
        NumericInput = 1, 
        LogicInput = 2, 
        NumericOutput = 3, 
        LogicOutput = 4, 
        SubroutineEnd = 5,
        // Names used by the program: no type yet, a subroutine output's input, a boolean output
        // and the legacy file's subroutine results (numeric values).
        None = Unknown,
        Subroutine = SubroutineEnd,
        OutputBool = LogicOutput,
        CNV_16bit = NumericOutput,
        CNV_32Float = NumericOutput,
        // Sides and corners of a block where a connector sits; no port in the database has these.
        Top = 100,
        Bottom,
        Left,
        Right,
        LeftTop,
        RightTop,
        MiddleLeft,
        MiddleRight,
        MiddleTop
    };
}
