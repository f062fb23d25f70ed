/*
 * A special connection with its type and its read and write values.
 */
namespace FenriRix.Base
{
    public interface ISpecialConnection
    {
        int Id { get; }
        SpecialConnectionType Type { get; }
        int WriteValue { get; }
        int ReadValue { get; }
    }
}
