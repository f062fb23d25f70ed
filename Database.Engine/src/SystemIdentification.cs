/*
 * A keyed system value stored as text, with a plain description and an optional localized
 * description id.
 */
namespace Database.Engine.Model
{
    using System;
    
    public class SystemIdentification
    {
        public long Id { get; set; }
        public string UniqueKey { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public Nullable<int> DescriptionId { get; set; }
    
        public virtual TextResourceKey TextResourceKey { get; set; }
    }
}
