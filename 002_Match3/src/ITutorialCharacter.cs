/// <summary>
/// The tutorial character's component, which says the tutorial's message.
/// </summary>
public interface ITutorialCharacter
{
    void ShowMessage(string message);
}
