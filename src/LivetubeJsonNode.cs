/// <summary>
/// Plain record of public fields; counts are ints, tags is a string array.
/// </summary>
public class LivetubeJsonNode
{
    public string id;
    public string link;
    public string author;
    public string title;
    public int viewing;
    public int view;
    public int comments;
    public string created;
    public string[] tags;
}
