/// <summary>
/// Plain record of public fields with no behaviour; the id array starts null.
/// </summary>
public class KeywordNode
{
    public string serverKeyword;
    public string Keyword;
    public string[] NowLiveIdList;
}
