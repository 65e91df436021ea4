/// <summary>
/// Plain record of four public string fields with no behaviour.
/// </summary>
public class NgWordNode
{
    public string serverNg;
    public string NgAuthorName;
    public string NgKeyword;
    public string NgTag;
}
