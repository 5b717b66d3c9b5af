namespace PetsM3.Event
{
    /// <summary>
    /// Animation and Action events go to every pet, a Message to one random pet (PetAI.ReactToEvent).
    /// </summary>
    public enum EventType
    {
        Animation,
        Message,
        Action
    }
}
