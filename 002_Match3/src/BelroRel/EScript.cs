/*
 * GetCom<T> returns the first listed ScriptableObject whose exact runtime type is T, or null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BelroRel
{
	public class EScript : ScriptableObject
	{
		public List<ScriptableObject> components;

		public T GetCom<T>() where T : ScriptableObject
		{
			return components.FirstOrDefault(i => i.GetType() == typeof(T)) as T;
		}
	}
}
