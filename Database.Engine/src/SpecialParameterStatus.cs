/*
 * A status entry keyed by UniqueKey, holding a parameter id as text, an optional register number
 * and a special-access flag.
 */
namespace Database.Engine.Model
{
    using System;
    
    public class SpecialParameterStatus
    {
        public int Id { get; set; }
        public string UniqueKey { get; set; }
        public string Description { get; set; }
        public string ParameterId { get; set; }
        public Nullable<int> RegisterNo { get; set; }
        public bool SpecialAccess { get; set; }
    }
}
