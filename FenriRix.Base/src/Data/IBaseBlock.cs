/*
 * Read-only identity of a block: an Id and a Number.
 */
namespace FenriRix.Base.Data
{
    public interface IBaseBlock
    {
        int Id { get;}
        int Number { get;}
    }
}
