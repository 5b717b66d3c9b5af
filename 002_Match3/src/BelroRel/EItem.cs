/*
 * Serializable EObject that adds an integer id and a long uid.
 */
namespace BelroRel
{
	[System.Serializable]
	public class EItem : EObject
	{
		public int id;
		public long uid;
	}
}
