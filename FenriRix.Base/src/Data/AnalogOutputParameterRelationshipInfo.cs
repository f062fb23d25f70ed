/*
 * Holds string identifiers linking a named analog output's parameter to another parameter.
 */
namespace FenriRix.Base.Data
{
    public class AnalogOutputParameterRelationshipInfo
    {
        public string AnalogOutputName { get; set; }

        public string AnalogOutputParameterId { get; set; }

        public string ParameterId { get; set; }
    }
}
