/*
 * Describes one end of an uploaded connection: a register name, a connection number and the
 * register's integer value, taken from registerValue.
 */
namespace FenriRix.Base.Data
{
    public class UploadedConnector
    {
        public UploadedConnector(string registerName, int connectionNumber, int registerValue)
        {
            RegisterName = registerName;
            ConnectionNumber = connectionNumber;
            Value = registerValue;
        }

        public string RegisterName { get; set; }

        public int ConnectionNumber { get; set; }

        public int Value { get; set; }
    }
}
