/*
 * A parameter identified by ParameterName, which blocks and bit parameters read for their names.
 * It reaches analog outputs two ways: directly through AnalogOutput.ParameterId and through the
 * relationship rows. Blocks reach it through BlockParameterRelationship.
 */
namespace Database.Engine.Model
{
    using System;
    using System.Collections.Generic;
    
    public class Parameter
    {
        public Parameter()
        {
            this.AnalogOutputParameterRelationships = new HashSet<AnalogOutputParameterRelationship>();
            this.AnalogOutputs = new HashSet<AnalogOutput>();
            this.BlockParameterRelationships = new HashSet<BlockParameterRelationship>();
        }
    
        public int Id { get; set; }
        public string ParameterName { get; set; }
        /// <summary>
        /// Nullable, so a parameter may have no detailed description.
        /// </summary>
        public Nullable<int> DescriptionDetailsId { get; set; }
    
        public virtual ICollection<AnalogOutputParameterRelationship> AnalogOutputParameterRelationships { get; set; }
        public virtual ICollection<AnalogOutput> AnalogOutputs { get; set; }
        public virtual ICollection<BlockParameterRelationship> BlockParameterRelationships { get; set; }
        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
