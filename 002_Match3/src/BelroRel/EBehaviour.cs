/*
 * GetCom<T> returns the first entry in components whose exact runtime type is T, or null;
 * subclasses of T don't match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelroRel
{
	public class EBehaviour : MonoBehaviour
	{
		public List<MonoBehaviour> components;

		public T GetCom<T>() where T : MonoBehaviour
		{
			return components.FirstOrDefault(i => i.GetType() == typeof(T)) as T;
		}
	}
}
