/// <summary>
/// This class holds user information received from the server
/// </summary>
public class UserInfo
{
    public int id;
    public string name;
    public int can_edit;
    public int can_edit_other;
}
