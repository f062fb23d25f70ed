/*
 * Simulated block kinds; None is 0 and the others follow from 1 to 7.
 */
namespace FenriRix.Base.Enums
{
    public enum SimulatedBlockType
    {
        None = 0,
        Digital,
        Analog,
        DigitalOption,
        AnalogOption,
        Pulse,
        DigitalOptionBcd,
        Other
    }
}
