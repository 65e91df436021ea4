/*
 * Builds a list of ProgramNode records from each site's downloaded feed. For each site class,
 * getProgramList resets programList and has the inherited Download write the feed to FileName.
 * parseFeed then walks a hidden .tmp copy with XmlTextReader, keeping the latest title, author, id
 * and similar values. It adds one node each time it reaches that site's trigger element:
 * published, ct:max_listener or pubDate. An author who already has a node from the same pass is
 * skipped, ConvertDateTime turns timestamps into yyyy/MM/dd HH:mm:ss text, and the Himawari reader
 * repeats this page by page into one list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

/// <summary>
/// Livetubeリストファイルから番組情報を取得する
/// </summary>
class LivetubeAtomFeed : DownloadFile
{
    /// <summary>
    /// Reassigned by every getProgramList call; parseFeed only adds to it, so it must be assigned
    /// before parseFeed runs.
    /// </summary>
    public List<ProgramNode> programList;

    public LivetubeAtomFeed(Logger logger)
    {
        // Each site gets its own system-wide named mutex, so downloads of one site are serialized
        // across threads and processes while different sites can download at once.
        this.mutexString = "LivetubeBalloon_dl" + "Livetube";
        this.dlmutex = new System.Threading.Mutex(false, this.mutexString);
        this.logger = logger;
    }

    public List<ProgramNode> getProgramList(string url, string FileName, int TimeoutTime)
    {
        //現在生放送リストを格納する変数を作る
        programList = new List<ProgramNode>();

        try
        {
            // If the response comes from the cache, Download writes nothing and returns false, and
            // parseFeed reads whatever file is already there.
            Download(url, FileName, TimeoutTime);
            parseFeed(FileName);
        }
        catch (System.Net.WebException e)
        {
            System.Diagnostics.Debug.WriteLine(url + " ダウンロードに問題発生");
            logger.WriteLine(" [Error]: フィードダウンロードに問題発生");
            logger.WriteLine(" [Error]: " + e.Message);
            // Download logs and rethrows WebException, and it is caught here, so the list comes
            // back empty because parsing never ran; other exceptions, such as IOException, reach
            // the caller.
            return programList;
        }

        return programList;
    }

    /// <summary>
    /// Returns how many nodes were added, or 0 when the file is missing.
    /// </summary>
    public int parseFeed(string FileName)
    {
        // These hold the latest value seen and are not reset between entries, so an entry lacking
        // a name element inherits the previous entry's author.
        string progTitle = null;
        string authorName = null;
        string nowLiveId = null;
        string updateTime = null;
        // The duplicate check starts at start_number; it is 0 here, so every node added in this
        // pass is compared.
        int start_number = 0;
        int number = 0;
        string server = "Livetube";
        bool LoopFlg = true;

        if (!(File.Exists(FileName)))
        {
            logger.WriteLine(" [error]: " + FileName + "が見つからないので処理を飛ばします。");
            return 0;
        }

        // Parsing runs on a hidden copy; File.Delete does nothing if no copy is left over, and
        // Copy overwrites one if it is.
        File.Delete(FileName + ".tmp");
        File.Copy(FileName, FileName + ".tmp", true);
        File.SetAttributes(FileName + ".tmp", FileAttributes.Hidden);
        StreamReader sr = new StreamReader(FileName + ".tmp");
        XmlTextReader xmlText = new XmlTextReader(sr);
        // With no resolver, external DTDs and entities are not fetched.
        xmlText.XmlResolver = null;
        try
        {
            // Each if tests the reader's current node; ReadElementContentAsString moves past the
            // end tag, so a later if in the same pass can match the next sibling before Read is
            // called again.
            while (xmlText.Read())
            {
                if (xmlText.Name == "title")
                {
                    progTitle = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "name")
                {
                    authorName = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "id")
                {
                    nowLiveId = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "published")
                {
                    updateTime = xmlText.ReadElementContentAsString();
                    // true converts to this machine's zone: 21:04:05+09:00 becomes 21:04:05 on a
                    // UTC+9 machine and 12:04:05 on a UTC machine.
                    updateTime = ConvertDateTime.ConvertAtomDateTime(updateTime, true);

                    bool AuthorConflict = false;
                    // published ends an entry's data; for a repeated author, reading jumps to the
                    // next node named entry, normally this entry's end tag, and continue then
                    // reads past it.
                    for (int i = start_number; i < number; i++)
                    {
                        if (string.Compare(authorName, programList[i].AuthorName) == 0)
                        {
                            AuthorConflict = true;
                            while (xmlText.Name != "entry" && LoopFlg == true)
                                LoopFlg = xmlText.Read();
                            break;
                        }
                    }
                    if (AuthorConflict == true)
                        continue;

                    programList.Add(new ProgramNode());
                    programList[number].server = server;
                    programList[number].title = progTitle;
                    programList[number].summary = "";
                    programList[number].AuthorName = authorName;
                    programList[number].NowLiveId = nowLiveId;
                    programList[number].tag = "";
                    programList[number].updateTime = updateTime;
                    // 1-based text: the node at index 0 gets "1".
                    programList[number].number = Convert.ToString(number + 1);
                    programList[number].notifyFlg = false;

                    number++;
                }
            }
        }
        catch (Exception e1)
        {
            // Malformed XML or a failed date conversion ends the walk; nodes already added stay
            // and are counted in the return value.
            System.Diagnostics.Debug.WriteLine(" [error]: LivetubeAtomFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(" [error]: LivetubeAtomFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(e1.Message);
        }


        // The copy has to be closed before it can be deleted.
        xmlText.Close();
        sr.Close();

        File.Delete(FileName + ".tmp");

        return number;
    }
}
/// <summary>
/// Same flow as the Livetube reader, but the node is built when ct:max_listener is read, so values
/// of the entry that come after that element go to the next node.
/// </summary>
class CaveTubeAtomFeed : DownloadFile
{
    public List<ProgramNode> programList;

    public CaveTubeAtomFeed(Logger logger)
    {
        this.mutexString = "LivetubeBalloon_dl" + "CaveTube";
        this.dlmutex = new System.Threading.Mutex(false, this.mutexString);
        this.logger = logger;
    }

    public List<ProgramNode> getProgramList(string url, string FileName, int TimeoutTime)
    {
        //現在番組リストを格納する変数を作る
        programList = new List<ProgramNode>();

        try
        {
            Download(url, FileName, TimeoutTime);
            parseFeed(FileName);
        }
        catch (System.Net.WebException e)
        {
            System.Diagnostics.Debug.WriteLine(url + " ダウンロードに問題発生");
            logger.WriteLine(" [Error]: フィードダウンロードに問題発生");
            logger.WriteLine(" [Error]: " + e.Message);
            return programList;
        }
        return programList;
    }

    public int parseFeed(string FileName)
    {
        string progTitle = null;
        string authorName = null;
        string nowLiveId = null;
        // summary, tag and the viewer, listener and comment counts are cleared after each node;
        // title, author, id, time and max_user carry over.
        string summary = null;
        string tag = null;
        string total_user = null;
        string max_user = null;
        string user = null;
        string comment = null;
        string updateTime = null;
        int start_number = 0;
        int number = 0;
        string server = "CaveTube";
        bool LoopFlg = true;

        if (!(File.Exists(FileName)))
        {
            logger.WriteLine(" [error]: " + FileName + "が見つからないので処理を飛ばします。");
            return 0;
        }

        File.Delete(FileName + ".tmp");
        File.Copy(FileName, FileName + ".tmp", true);
        File.SetAttributes(FileName + ".tmp", FileAttributes.Hidden);
        StreamReader sr = new StreamReader(FileName + ".tmp");
        XmlTextReader xmlText = new XmlTextReader(sr);
        xmlText.XmlResolver = null;
        try
        {
            while (xmlText.Read())
            {
                if (xmlText.Name == "title")
                {
                    progTitle = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "name")
                {
                    authorName = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "id")
                {
                    nowLiveId = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "summary")
                {
                    summary = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "published")
                {
                    updateTime = xmlText.ReadElementContentAsString();
                    updateTime = ConvertDateTime.ConvertAtomDateTime(updateTime, true);
                }
                if (xmlText.Name == "ct:tag")
                {
                    tag = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "ct:viewer")
                {
                    total_user = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "ct:listener")
                {
                    user = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "ct:comment_num")
                {
                    comment = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "ct:max_listener")
                {
                    max_user = xmlText.ReadElementContentAsString();

                    // When an entry is skipped, its summary, tag and counts are not cleared,
                    // because the reset below is skipped too.
                    bool AuthorConflict = false;
                    for (int i = start_number; i < number; i++)
                    {
                        if (string.Compare(authorName, programList[i].AuthorName) == 0)
                        {
                            AuthorConflict = true;
                            while (xmlText.Name != "entry" && LoopFlg == true)
                                LoopFlg = xmlText.Read();
                            break;
                        }
                    }
                    if (AuthorConflict == true)
                        continue;

                    programList.Add(new ProgramNode());
                    programList[number].server = server;
                    programList[number].title = progTitle;
                    programList[number].AuthorName = authorName;
                    // A missing summary becomes empty text; tag starts as null and is reset to
                    // empty text only after a node is built.
                    if (summary != null)
                        programList[number].summary = summary;
                    else
                        programList[number].summary = "";
                    programList[number].NowLiveId = nowLiveId;
                    programList[number].tag = tag;
                    programList[number].TotalUserNum = total_user;
                    programList[number].MaxUserNum = max_user;
                    programList[number].UserNum = user;
                    programList[number].CommentNum = comment;
                    programList[number].updateTime = updateTime;
                    programList[number].number = Convert.ToString(number + 1);
                    programList[number].notifyFlg = false;

                    number++;
                    summary = null; tag = ""; total_user = null; user = null; comment = null;
                }
            }
        }
        catch (Exception e1)
        {
            System.Diagnostics.Debug.WriteLine(" [error]: CaveTubeAtomFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(" [error]: CaveTubeAtomFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(e1.Message);
        }


        xmlText.Close();
        sr.Close();

        File.Delete(FileName + ".tmp");

        return number;
    }

}

/// <summary>
/// RSS version of the same flow, read page by page; all pages share one programList and one running
/// count.
/// </summary>
class HimawariRssFeed : DownloadFile
{
    public List<ProgramNode> programList;

    public HimawariRssFeed(Logger logger)
    {
        this.mutexString = "LivetubeBalloon_dl" + "ひまわりストリーム";
        this.dlmutex = new System.Threading.Mutex(false, this.mutexString);
        this.logger = logger;
    }

    public List<ProgramNode> getProgramList(string url, string FileName, int TimeoutTime)
    {
        //現在番組リストを格納する変数を作る
        programList = new List<ProgramNode>();

        try
        {
            int lastRes = 0;
            int resNumber = 0;
            long pageNumber = 0;
            bool flgstop = false;
            string baseUrl = url;

            while (flgstop == false)
            {
                lastRes = resNumber;
                // The page number is appended to baseUrl as text with no separator: 0, 1, 2 and so
                // on.
                url = baseUrl + pageNumber;
                Download(url, FileName, TimeoutTime);
                resNumber = parseFeed(FileName, resNumber);
                // Paging goes on only while a page adds exactly 30 nodes. For example, page 0
                // takes the count from 0 to 30, and page 1 takes it from 30 to 42, so paging stops
                // after page 1. Duplicates skipped on a page or a missing file, which makes
                // parseFeed return 0, also stop it.
                if ((resNumber - lastRes) == 30) flgstop = false;
                else flgstop = true;
                pageNumber++;
            }
        }
        catch (System.Net.WebException e)
        {
            System.Diagnostics.Debug.WriteLine(url + " ダウンロードに問題発生");
            logger.WriteLine(" [Error]: フィードダウンロードに問題発生");
            logger.WriteLine(" [Error]: " + e.Message);
            // Nodes from pages read before the failure stay in the returned list.
            return programList;
        }
        return programList;
    }

    /// <summary>
    /// number is the running count on entry and is returned with this page's nodes added; it also
    /// sets start_number, so duplicates are sought only among this page's nodes.
    /// </summary>
    public int parseFeed(string FileName, int number)
    {
        string progTitle = null;
        string authorName = null;
        string nowLiveId = null;
        string summary;
        string updateTime = null;
        int start_number = number;
        string server = "ひまわりストリーム";
        bool LoopFlg = true;

        if (!(File.Exists(FileName)))
        {
            logger.WriteLine(" [error]: " + FileName + "が見つからないので処理を飛ばします。");
            return 0;
        }

        File.Delete(FileName + ".tmp");
        File.Copy(FileName, FileName + ".tmp", true);
        File.SetAttributes(FileName + ".tmp", FileAttributes.Hidden);
        StreamReader sr = new StreamReader(FileName + ".tmp");
        XmlTextReader xmlText = new XmlTextReader(sr);
        xmlText.XmlResolver = null;
        try
        {
            while (xmlText.Read())
            {
                if (xmlText.Name == "title")
                {
                    progTitle = xmlText.ReadElementContentAsString();
                }
                // The item's link text serves as its id.
                if (xmlText.Name == "link")
                {
                    nowLiveId = xmlText.ReadElementContentAsString();
                }
                if (xmlText.Name == "description") 
                {
                    // The author is cut from the description: the text after 配信者:<b> up to the
                    // next </b>, so "配信者:<b>abc</b>" gives abc. Without the marker the search
                    // starts at the beginning, and without </b> all remaining text becomes the
                    // author.
                    summary = xmlText.ReadElementContentAsString();

                    string Author = "配信者:<b>";

                    int AuthorPos = summary.IndexOf(Author);

                    if (AuthorPos != -1) summary = summary.Substring(AuthorPos + Author.Length);

                    int AuthorEndPos = summary.IndexOf("</b>");

                    if (AuthorEndPos == -1) authorName = summary;
                    else authorName = summary.Substring(0, AuthorEndPos);

                }
                if (xmlText.Name == "pubDate")
                {
                    updateTime = xmlText.ReadElementContentAsString();
                    // false keeps the clock time as written in the feed.
                    updateTime = ConvertDateTime.ConvertRssDateTime(updateTime, false);

                    bool AuthorConflict = false;
                    for (int i = start_number; i < number; i++)
                    {
                        if (string.Compare(authorName, programList[i].AuthorName) == 0)
                        {
                            AuthorConflict = true;
                            while (xmlText.Name != "item" && LoopFlg == true)
                                LoopFlg = xmlText.Read();
                            break;
                        }
                    }
                    if (AuthorConflict == true)
                        continue;

                    programList.Add(new ProgramNode());
                    programList[number].server = server;
                    programList[number].title = progTitle;
                    // summary and tag are stored empty; the description is used only for the
                    // author.
                    programList[number].summary = "";
                    programList[number].AuthorName = authorName;
                    programList[number].NowLiveId = nowLiveId;
                    programList[number].tag = "";
                    programList[number].updateTime = updateTime;
                    programList[number].number = Convert.ToString(number + 1);
                    programList[number].notifyFlg = false;

                    number++;
                }
            }
        }
        catch (Exception e1)
        {
            System.Diagnostics.Debug.WriteLine(" [error]: HimawariRssFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(" [error]: HimawariRssFeed XML異常発生。以降のXMLは無視されます。");
            logger.WriteLine(e1.Message);
        }


        xmlText.Close();
        sr.Close();

        File.Delete(FileName + ".tmp");

        return number;
    }
}

class ConvertDateTime
{
    public ConvertDateTime()
    { }

    /// <summary>
    /// Atomの日時(RFC 3339)を "yyyy/MM/dd HH:mm:ss" に変換する
    /// </summary>
    /// <param name="dateTime">2012-10-13T21:04:05+09:00 の形式の日時</param>
    /// <param name="local">true: この端末の時刻にする、false: フィードに書かれた時刻のまま</param>
    public static string ConvertAtomDateTime(string dateTime, bool local)
    {
        // XmlConvert parses the xsd:dateTime form with its offset; bad text throws, and the parse
        // loops catch it.
        return FormatDateTime(XmlConvert.ToDateTimeOffset(dateTime.Trim()), local);
    }

    /// <summary>
    /// RSSの日時(RFC 822/1123)を "yyyy/MM/dd HH:mm:ss" に変換する
    /// </summary>
    /// <param name="dateTime">Sat, 13 Oct 2012 12:04:05 GMT や +0900 の形式の日時</param>
    /// <param name="local">true: この端末の時刻にする、false: フィードに書かれた時刻のまま</param>
    public static string ConvertRssDateTime(string dateTime, bool local)
    {
        // GMT becomes +0000 so the zone fits the numeric zzz pattern, and InvariantCulture
        // requires English day and month abbreviations; "Sat, 13 Oct ... 12:04:05 GMT" with local
        // false ends in 12:04:05.
        string value = dateTime.Trim().Replace("GMT", "+0000");
        return FormatDateTime(DateTimeOffset.ParseExact(value, "ddd, d MMM yyyy HH:mm:ss zzz", System.Globalization.CultureInfo.InvariantCulture), local);
    }

    private static string FormatDateTime(DateTimeOffset dateTime, bool local)
    {
        // LocalDateTime converts to this machine's zone, while DateTime keeps the written clock
        // time and drops the offset.
        DateTime time = local ? dateTime.LocalDateTime : dateTime.DateTime;
        // InvariantCulture keeps / and : as written instead of the current culture's separators.
        return time.ToString("yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }
}
