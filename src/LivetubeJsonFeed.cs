/*
 * Fetches a Livetube JSON listing into a file and turns its entries into ProgramNode objects.
 * getProgramList resets the shared programList field, downloads through the inherited Download,
 * then calls parseFeed. parseFeed reads a hidden temporary copy of the saved file, deserializes it
 * as a LivetubeJsonNode array, and appends one ProgramNode per non-null entry. Because parseFeed
 * only appends, programList must already exist before it is called.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;//JsonFeed取得と解析用
using System.Threading;

/// <summary>
/// Livetube(JSON) RSSフィード取得と解析
/// </summary>
class LivetubeJsonFeed : DownloadFile
{
    public List<ProgramNode> programList;
    /// <summary>
    /// コンストラクタ
    /// 変数の初期化などを行う。
    /// </summary>
    /// <param name="logger"></param>
    public LivetubeJsonFeed(Logger logger)
    {
        try
        {
            // The name is fixed, so every instance opens the same named mutex, created without
            // initial ownership.
            this.mutexString = "LivetubeBalloon_dl" + "Livetube";
            this.dlmutex = new Mutex(false, this.mutexString);
            this.logger = logger;
        }
        catch (Exception)
        {
            // Releases whatever was set up before the failure, then rethrows so the caller still
            // sees the exception.
            this.Dispose(true);
            throw;
        } // catch
    } // constructor

    /// <summary>
    /// JsonFeedファイルを取得して解析し値を返す。
    /// </summary>
    /// <param name="server">取得するJsonFeedのURL</param>
    /// <param name="path">JsonFeedを保存するパス</param>
    /// <param name="timeout">ダウンロードするときのタイムアウト時間</param>
    /// <returns></returns>
    public List<ProgramNode> getProgramList(string server, string path, int timeout)
    {
        // A new list on each call means earlier results are dropped and the caller never gets
        // null, even when the download fails.
        programList = new List<ProgramNode>(); // 戻り値が null だった場合の対策
        try
        {
            Download(server, path, timeout);
            parseFeed(path);
        }
        catch (System.Net.WebException e)
        {
            System.Diagnostics.Debug.WriteLine(server + " " + "ダウンロードに問題発生");
            logger.WriteLine(" [Error]: フィードダウンロードに問題発生");
            logger.WriteLine(" [Error]: " + e.Message);
            // Parsing never ran, so the returned list is empty.
            return programList;
        }

        return programList;
    } // getProgramList

    /// <summary>
    /// Json(RSS)フィードを解析する
    /// </summary>
    /// <param name="path">Jsonフィードが保存されているパス</param>
    /// <returns></returns>
    public int parseFeed(string path)
    {
        int k = 0;
        string server = "Livetube";

        LivetubeJsonNode[] nodes = new LivetubeJsonNode[1];
        // With no saved file, nothing is added and the count is 0.
        if (!System.IO.File.Exists(path))
        {
            logger.WriteLine(" [error]: " + path + "が見つからないので処理を飛ばします。");
            return 0;
        }
        // Removes any leftover copy, then parses a hidden copy rather than the saved file itself.
        System.IO.File.Delete(path + ".tmp");
        System.IO.File.Copy(path, path + ".tmp", true);
        System.IO.File.SetAttributes(path + ".tmp", FileAttributes.Hidden);

        try
        {
            // If reading fails, nodes keeps its initial one-element array whose only slot is null,
            // so the loop below adds nothing.
            using (FileStream fs = new FileStream(path + ".tmp", FileMode.Open))
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(nodes.GetType());
                nodes = (LivetubeJsonNode[])ser.ReadObject(fs);
            }
        }
        catch (System.InvalidOperationException e)
        {
            System.Diagnostics.Debug.WriteLine(path + " " + "のフォーマットがおかしい");
            System.Diagnostics.Debug.WriteLine(e.Message);
            logger.WriteLine(" [Error]: " + path + " " + "のフォーマットが異常です");
        }
        catch (System.IO.FileNotFoundException e)
        {
            System.Diagnostics.Debug.WriteLine(e.FileName + " が存在しない");
            logger.WriteLine(" [Worn]: " + e.FileName + " が存在しない");
        }
        catch (Exception e)
        {
            System.Diagnostics.Debug.WriteLine(e.Message + " なんかエラー");
            logger.WriteLine(" [Error]: " + e.Message);
        } // catch
        System.IO.File.Delete(path + ".tmp");
        // The deserializer may return null, for example for a JSON null, so an empty array is used
        // instead.
        if (nodes == null)
        {
            nodes = new LivetubeJsonNode[0];
        }
        for (int j = 0; j < nodes.Length; ++j)
        {
            if (nodes[j] == null)
            {
                continue;
            }
            // k indexes the entry just added, which lines up only when programList started empty.
            // For nodes [a, null, b], k becomes 0 then 1, so b is stored at index 1.
            programList.Add(new ProgramNode());
            programList[k].server = server;
            programList[k].title = nodes[j].title;
            programList[k].summary = "";
            programList[k].AuthorName = nodes[j].author;
            programList[k].NowLiveId = "http://livetube.cc/" + nodes[j].link;
            programList[k].tag = "";
            // Tags are joined with spaces and the trailing space trimmed, so ["a","b"] becomes "a
            // b".
            for (int i = 0; i < nodes[j].tags.Length; ++i)
            {
                programList[k].tag += nodes[j].tags[i] + " ";
            }
            programList[k].tag = programList[k].tag.Trim();
            programList[k].TotalUserNum = Convert.ToString(nodes[j].view);
            programList[k].MaxUserNum = "";
            programList[k].UserNum = Convert.ToString(nodes[j].viewing);
            programList[k].CommentNum = Convert.ToString(nodes[j].comments);
            programList[k].updateTime = ConvertDateTime.ConvertRssDateTime(nodes[j].created, true);
            // Gives a 1-based position among added entries, so null nodes leave no gaps.
            programList[k].number = Convert.ToString(k + 1);
            programList[k].notifyFlg = false;

            k++;
        }
        // Returns how many entries were added.
        return k;
    } // parseFeed
} // LivetubeJsonFeed
