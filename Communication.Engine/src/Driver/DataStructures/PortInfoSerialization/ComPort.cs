/*
 * Pairs a port name with its number, with equality and hashing based only on Number. Two ComPorts
 * with different names but the same number are equal, and comparing with null or a non-ComPort
 * gives false.
 */
namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    public class ComPort
    {
        public string Name { get; set; }
        public int Number { get; set; }

        public ComPort(string name, int number)
        {
            Name = name;
            Number = number;
        }

        public override bool Equals(object obj)
        {
            return Number == (obj as ComPort)?.Number;
        }

        public override int GetHashCode()
        {
            // Number alone, as Equals compares.
            return Number.GetHashCode();
        }
    }
}
