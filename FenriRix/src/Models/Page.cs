/*
 * Creates a page either around a live BlocksGraphSource or from serialized diagram text. Both
 * constructors also set the page number, ID and name.
 */
namespace FenriRix.Models
{
    public class Page : PageBase
    {
        public Page(BlocksGraphSource graphSource, int number, int id, string name = null)
        {
            GraphSource = graphSource;

            Number = number;
            ID = id;
            Name = name;
        }

        public Page(string serializedDiagramData, int number, int id, string name)
        {
            SerializedDiagram = serializedDiagramData;

            Number = number;
            ID = id;
            Name = name;
        }
    }
}
