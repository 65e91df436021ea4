/// <summary>
/// Plain record of public fields describing an author entry, with no behaviour.
/// </summary>
public class AuthorNode
{
    public string serverAuthor;
    public string AuthorName;
    public string NickName;
    public string NowLiveId;
    public bool AlertFlg;
}
