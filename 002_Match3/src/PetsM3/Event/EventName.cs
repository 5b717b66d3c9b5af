namespace PetsM3.Event
{
    /// <summary>
    /// The names of Message events are the keys of PetMonologues' events.
    /// </summary>
    public enum EventName
    {
        InitFeeding,
        Feeding,
        Dance,
        welcome,
        first_welcome,
        win,
        fail
    }
}
