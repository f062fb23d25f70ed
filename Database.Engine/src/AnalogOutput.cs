/*
 * Holds one analog output row: an optional link to a parameter, a selection string with its sort
 * order, an active flag, and the parameter relationship rows that point back to it through
 * AnalogOutputId.
 */
namespace Database.Engine.Model
{
    using System;
    using System.Collections.Generic;
    
    public class AnalogOutput
    {
        public AnalogOutput()
        {
            this.AnalogOutputParameterRelationships = new HashSet<AnalogOutputParameterRelationship>();
        }
    
        public long Id { get; set; }
        public Nullable<int> ParameterId { get; set; }
        public string SelectValueString { get; set; }
        public long SelectValueOrder { get; set; }
        public bool IsActive { get; set; }
    
        public virtual ICollection<AnalogOutputParameterRelationship> AnalogOutputParameterRelationships { get; set; }
        public virtual Parameter Parameter { get; set; }
    }
}
