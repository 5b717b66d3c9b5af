/*
 * Keeps inspector-set groups of pet lines per event name. Through the static instance set in
 * Awake, it returns a randomly chosen group's messages for the first matching event name, or null
 * if no event matches.
 */
using UnityEngine;

public class PetMonologues : MonoBehaviour
{
	public static PetMonologues instance;

	[System.Serializable]
	public class Monologues
	{
		public string[] messages;
	}

	[System.Serializable]
	public class Events
	{
		public string name;
		public Monologues[] monologues;
	}

	public Events[] events;
    
    void Awake()
    {
    	instance = this;
    }
    
    public string[] GetRandomMessage(string eventName)
    {
    	for(int i = 0; i < events.Length; i++)
    	{
    		if(events[i].name == eventName)
    		{
    			return events[i].monologues[Random.Range(0, events[i].monologues.Length)].messages;
    		}
    	}
    	
    	// Not found
    	return null;
    }
}
