/*
 * Keeps arbitrary objects in a component list and finds them by exact runtime type, so a subclass
 * instance never matches its base type. Lookups and RemoveComponent<T> act on the first match
 * only. AddComponent<T> builds T through Activator's parameterless construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroRel
{
	[Serializable]
	public class EObject
	{
		public List<object> components;

		public EObject()
		{
			components = new List<object>();
		}

		public object AddComponent(object obj)
		{
			components.Add(obj);
			return obj;
		}

		public T AddComponent<T>()
		{
			T component = Activator.CreateInstance<T>();
			components.Add(component);
			return component;
		}

		public void RemoveComponent<T>()
		{
			components.Remove(components.FirstOrDefault(i => i.GetType() == typeof(T)));
		}

		public object GetComponent(Type type)
		{
			return components.FirstOrDefault(i => i.GetType() == type);
		}

		public T GetComponent<T>()
		{
			return (T)components.FirstOrDefault(i => i.GetType() == typeof(T));
		}

		public List<T> GetComponents<T>()
		{
			return components.Where(i => i.GetType() == typeof(T)).Select(i => (T)i).ToList();
		}
	}
}
