/*
 * Read-only option of a bit parameter, with its order, bit selection string and values.
 */
namespace FenriRix.Base.Data
{
    public interface IBitParameterSelection
    {
        int Id { get; }
        int Order { get; }
        string BitSelectionString { get; }
        int BitSelectionValue { get; }
        int Value { get; }
        string Description { get; }
    }
}
