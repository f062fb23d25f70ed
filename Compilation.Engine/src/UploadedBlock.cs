using FenriRix.Base.Data;

namespace Compilation.Engine
{
    /// <summary>
    /// A block read back from the drive: the template block's Id (a subroutine block's Id is
    /// 0 or less) and its number on the page.
    /// </summary>
    public class UploadedBlock : IBaseBlock
    {
        public UploadedBlock(int id, int number)
        {
            Id = id;
            Number = number;
        }

        public int Id { get; private set; }

        public int Number { get; private set; }
    }
}
