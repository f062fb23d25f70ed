/*
 * Classifies port types and decides which links are allowed. An output may link only to an input
 * of the same kind, numeric to numeric or logic to logic. SubroutineEnd counts as an input and
 * accepts either kind, so NumericOutput to LogicInput returns false.
 */
namespace FenriRix.Base
{
    public static class PortTypeExtensions
    {
        public static bool IsOutputPort(this PortType type)
        {
            return type == PortType.NumericOutput || type == PortType.LogicOutput;
        }

        public static bool IsInputPort(this PortType type)
        {
            return type == PortType.NumericInput || type == PortType.LogicInput || type == PortType.SubroutineEnd;
        }

        public static bool IsCompatibleTarget(this PortType source, PortType target)
        {
            return source == PortType.NumericOutput && (target == PortType.NumericInput || target == PortType.SubroutineEnd)
                || source == PortType.LogicOutput && (target == PortType.LogicInput || target == PortType.SubroutineEnd);
        }
    }
}
