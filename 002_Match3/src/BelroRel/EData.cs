/*
 * Serializable EObject that adds an integer id to its component list.
 */
namespace BelroRel
{
	[System.Serializable]
	public class EData : EObject
	{
		public int id;
	}
}
