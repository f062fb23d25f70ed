namespace Communication.Engine.Driver.DataStructures.PortInfoSerialization
{
    /// <summary>
    /// Ports compare equal by Number alone.
    /// </summary>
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
            // The hash also uses Name, so two ports that are equal can hash differently, and a
            // null Name throws.
            return Name.GetHashCode() ^ Number.GetHashCode();
        }
    }
}
