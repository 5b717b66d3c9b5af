/// <summary>
/// This class holds level information received from the server
/// </summary>
public class ServerLevelInfo
{
    public int id;
    public int level_id;
    public int level_version;
    public int author_id;
    public int editor_id;
    public int is_actual;
    public int is_deleted;
    public string json_data;
    public string date;
    public string author;
    public string editor;
    public int count_results;
    public int count_results_total;
}
