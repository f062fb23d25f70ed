/*
 * A port type row naming a connection type, with the ports that refer to it.
 */
namespace Database.Engine.Model
{
    using System.Collections.Generic;
    
    public class PortType
    {
        public PortType()
        {
            this.Ports = new HashSet<Port>();
        }
    
        public int Id { get; set; }
        public string ConnectionTypeName { get; set; }
    
        public virtual ICollection<Port> Ports { get; set; }
    }
}
