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
        SubroutineEnd = 5
    };
}
