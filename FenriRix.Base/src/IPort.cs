/*
 * A port on a block; only Type and DisplayedDescription can be set.
 */
namespace FenriRix.Base
{
    public interface IPort
    {
        int Id { get; }
        int Value { get; }
        PortType Type { get; set; }
        int Number { get; }
        string Description { get; }
        string DetailedDescription { get; }
        string DisplayedDescription { get; set; }
    }
}
