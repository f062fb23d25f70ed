/*
 * Pairs a ConnectionMethod value with a display name; both are set by the constructor and stay
 * writable afterwards.
 */
namespace FenriRix.Base.Data
{
    public class ConnectionMethodInfo
    {
        public ConnectionMethodInfo(ConnectionMethod method, string name)
        {
            ConnectionMethod = method;
            Name = name;
        }

        public ConnectionMethod ConnectionMethod { get; set; }

        public string Name { get; set; }
    }
}
