/// <summary>
/// Holds one entry's data as public fields, with counts and update time kept as strings plus one
/// bool flag; it has no logic or validation.
/// </summary>
public class ProgramNode
{
    public string number;
    public string server;
    public string title;
    public string AuthorName;
    public string summary;
    public string NowLiveId;
    public string TotalUserNum;
    public string MaxUserNum;
    public string UserNum;
    public string CommentNum;
    public string tag;
    public string updateTime;
    public bool notifyFlg;
}
