/*
 * Joins an analog output, by its long id, to a parameter, by its int id, with a navigation
 * property to each side.
 */
namespace Database.Engine.Model
{
    public class AnalogOutputParameterRelationship
    {
        public long Id { get; set; }
        public long AnalogOutputId { get; set; }
        public int ParameterId { get; set; }
    
        public virtual AnalogOutput AnalogOutput { get; set; }
        public virtual Parameter Parameter { get; set; }
    }
}
