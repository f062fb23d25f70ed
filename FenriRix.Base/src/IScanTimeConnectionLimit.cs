/*
 * One scan time choice with its connection count; SingleStepMultiplier is its only settable
 * member.
 */
namespace FenriRix.Base
{
    public interface IScanTimeConnectionLimit
    {
        int Id { get; }
        int SelectValue { get; }
        int NumberOfConnections { get; }
        int DescriptionId { get; }
        string Description { get; }
        bool AvailableInStandard { get; }
        int SingleStepMultiplier { get; set; }
    }
}
