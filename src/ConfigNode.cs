/// <summary>
/// Plain settings record with only public fields: per-site URLs and local file names, feature and
/// display flags, timings, window positions and sizes, and list column widths and sort values.
/// Nothing here reads, checks or sets defaults for them, so ints start at 0, bools at false, and
/// strings and the array at null.
/// </summary>
public class ConfigNode
{
    public int SleepTime;
    public string AlertFile;
    public string AlertFile2;
    public string AlertFile3;
    public string BrowserPath;
    public bool hServer;
    public bool keywordCvt;
    public bool UpdateSync;
    public bool LivetubeJson;
    public bool DisableFirstNotify;
    public bool DontShowNiconico;
    public bool ViewProgramSite;
    public bool ViewTotalUserNum;
    public bool ViewMaxUserNum;
    public bool ViewUserNum;
    public bool ViewCommentNum;
    public bool ViewTag;
    public bool EnableLivetube;
    public bool EnableCaveTube;
    public bool EnableHimawari;
    public bool DisableProgramListByBrowser;

    public string AtomLivetubeFile;
    public string JsonLivetubeFile;
    public string AtomCaveTubeFile;
    public string RssHimawariFile;

    public string AtomLivetubeURL;
    public string JsonLivetubeURL;
    public string AtomCaveTubeURL;
    public string RssHimawariURL;

    public int PopupTime;
    public int TimeoutTime;
    public int SoundVolume;

    public System.Drawing.Point NotifyListPos;
    public System.Drawing.Point AlertListPos;
    public System.Drawing.Point ProgramPos;
    public System.Drawing.Point NgListPos;
    public System.Drawing.Point ConfigFormPos;

    public System.Drawing.Size ProgramListSize;

    public int NgListHeight;
    public int NotifyListHeight;
    public int AlertListHeight;

    /// <summary>
    /// A reference to an array; its length is not fixed here.
    /// </summary>
    public int[] ProgramListWidth;
    public int sortColumn;
    public int sortNumber;
    public int sortTitle;
    public int sortAuthor;
    public int sortTime;
    public int sortSite;
    public int sortTUser;
    public int sortMUser;
    public int sortUser;
    public int sortCom;
    public int sortTag;
}
