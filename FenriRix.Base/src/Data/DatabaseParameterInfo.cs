/*
 * Carries a numeric parameter id together with its name and description text.
 */
namespace FenriRix.Base.Data
{
    public class DatabaseParameterInfo
    {
        public int ParameterId { get; set; }

        public string ParameterName { get; set; }

        public string DescriptionDetails { get; set; }
    }
}
