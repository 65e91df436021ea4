/// <summary>
/// Plain record of public fields with no behaviour; the id array starts null.
/// </summary>
public class NotifyNode
{
    public string server;
    public string author;
    public string nickName;
    public string keyword;
    public string tag;
    public string[] NowLiveIdList;
}
