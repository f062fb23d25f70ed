/*
 * Names a kind of special connection, with the SpecialConnectionInfo rows that refer to it through
 * their SpecialConnectionInfoType navigation.
 */
namespace Database.Engine.Model
{
    using System.Collections.Generic;
    
    public class SpecialConnectionInfoType
    {
        public SpecialConnectionInfoType()
        {
            this.SpecialConnectionInfoes = new HashSet<SpecialConnectionInfo>();
        }
    
        public int Id { get; set; }
        public string Name { get; set; }
    
        public virtual ICollection<SpecialConnectionInfo> SpecialConnectionInfoes { get; set; }
    }
}
