/*
 * Two block tab kinds: Normal is 0 and Subroutine is 1.
 */
namespace FenriRix.Enums
{
	public enum BlockTabType 
	{
		Normal, 
		Subroutine
	}
}
