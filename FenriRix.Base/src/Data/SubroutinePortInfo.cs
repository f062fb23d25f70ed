/*
 * Records a subroutine port's id and number with its internal and external IPort objects; the
 * constructor sets all four, and private setters keep them unchanged afterwards.
 */
namespace FenriRix.Base.Data
{
    public class SubroutinePortInfo
    {
        public SubroutinePortInfo(int id, int number, IPort internalOutputPort, IPort externalOutputPort)
        {
            Id = id;
            Number = number;
            InternalOutputPort = internalOutputPort;
            ExternalOutputPort = externalOutputPort;

        }

        public int Id { get; private set; }

        public int Number { get; private set; }

        public IPort InternalOutputPort { get; private set; }

        public IPort ExternalOutputPort { get; private set; }
    }
}
