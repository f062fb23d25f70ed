/*
 * A mutable record of one selectable value string, its sort order, an active flag and the owning
 * parameter id.
 */
namespace FenriRix.Base.Data
{
    public class IAnalogOutput
    {
        public long Id { get; set; }

        public string ParameterId { get; set; }

        public string SelectValueString { get; set; }

        public long SelectValueOrder { get; set; }

        public bool IsActive { get; set; }
    }
}
