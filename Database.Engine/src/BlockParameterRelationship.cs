/*
 * Links one block to one parameter and carries settings for that link. These are a hidden flag
 * with the value to set, an analog-output flag with its value, and the bit parameters defined on
 * the link.
 */
namespace Database.Engine.Model
{
    using System;
    using System.Collections.Generic;
    
    public class BlockParameterRelationship
    {
        public BlockParameterRelationship()
        {
            this.BitParameterInfos = new HashSet<BitParameterInfo>();
        }
    
        public int Id { get; set; }
        public int BlockId { get; set; }
        public int ParameterId { get; set; }
        public bool BlockOneUseWhenGreaterThanZero { get; set; }
        public bool ParameterHidden { get; set; }
        /// <summary>
        /// Block reads these two nullable values with .Value for flagged rows, so every flagged row
        /// must have its value set.
        /// </summary>
        public Nullable<int> HiddenSetValue { get; set; }
        public bool AnalogOutputAssignable { get; set; }
        public Nullable<int> AnalogOutputValue { get; set; }
    
        public virtual ICollection<BitParameterInfo> BitParameterInfos { get; set; }
        public virtual Block Block { get; set; }
        public virtual Parameter Parameter { get; set; }
    }
}
