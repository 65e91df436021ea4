/*
 * Helpers for the rest of the program. AuthorAdder appends prefilled rows to two grids passed to
 * it. Logger appends timestamped lines to a file under a system-wide named mutex and holds back
 * any line it fails to write until a later write succeeds. DownloadFile is the base of the feed
 * readers: it fetches a URL into a file while holding a per-site named mutex, so one site's
 * downloads never overlap across threads or processes.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;
using System.Text;

/// <summary>
/// 通知リスト編集部分ユーティリティ
/// </summary>
public class AuthorAdder
{
    private System.Windows.Forms.DataGridView NotifyList;
    private System.Windows.Forms.DataGridView NgWordList;

    public AuthorAdder(System.Windows.Forms.DataGridView NotifyList, System.Windows.Forms.DataGridView NgWordList)
    {
        this.NotifyList = NotifyList;
        this.NgWordList = NgWordList;
    }

    /// <summary>
    /// Both grids stay null, so the Add methods would throw NullReferenceException on an instance
    /// made this way.
    /// </summary>
    public AuthorAdder()
    { }

    public void AddAuthorList(string server, string author, string nick)
    {
        // The target index is RowCount minus one, taken before the add; with 3 rows the values go
        // to index 2.
        int rowNum = NotifyList.RowCount - 1;
        NotifyList.Rows.Add();
        NotifyList[0, rowNum].Value = server;
        NotifyList[1, rowNum].Value = author;
        NotifyList[2, rowNum].Value = nick;
        NotifyList[3, rowNum].Value = "";
        NotifyList[4, rowNum].Value = "";
    }
    public void AddNgWordList(string author, string keyword)
    {
        int rowNum = NgWordList.RowCount - 1;
        NgWordList.Rows.Add();
        NgWordList[0, rowNum].Value = author;
        NgWordList[1, rowNum].Value = keyword;
        NgWordList[2, rowNum].Value = "";
    }
}

/// <summary>
/// デバッグログ書き込みのためのユーティリティクラス
/// </summary>
public class Logger : IDisposable
{
    /// <summary>
    /// Holds timestamped lines, each ending in \r\n, that failed to write.
    /// </summary>
    private string OutFile;
    private System.IO.StreamWriter logger;
    private string ngBuf;

    /// <summary>
    /// Creates or empties the file at once; each WriteLine reopens it to append.
    /// </summary>
    public Logger(string OutFile)
    {
        this.OutFile = OutFile;
        logger = new System.IO.StreamWriter(OutFile, false);
        logger.Close();
        ngBuf = "";
    }

    /// <summary>
    /// With no file set, WriteLine does nothing.
    /// </summary>
    public Logger()
    {
        ngBuf = "";
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void WriteLine(string message)
    {
        if (OutFile != null)
        {
            // One mutex name for every Logger in every process; it is polled every 10 ms.
            System.Threading.Mutex logmutex = new System.Threading.Mutex(false, "LivetubeBalloon_log");
            if (logmutex.WaitOne(0, false) == false)
            {
                do
                {
                    System.Threading.Thread.Sleep(10);
                } while (logmutex.WaitOne(0, false) == false);
            }
            try
            {
                logger = new System.IO.StreamWriter(OutFile, true);
                // Held-back lines go first, which keeps the file in order; their outer line breaks
                // are trimmed because WriteLine adds one.
                if (ngBuf != "")
                {
                    ngBuf = ngBuf.Trim("\r\n".ToCharArray());
                    logger.WriteLine(ngBuf);
                    ngBuf = "";
                }
                logger.WriteLine(System.DateTime.Now + " " + message);
                logger.Flush();
                logger.Close();
            }
            catch (System.IO.IOException e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                // The line is kept and written before the next message.
                ngBuf += System.DateTime.Now + " " + message + "\r\n";

            }
            logmutex.ReleaseMutex();
            logmutex.Close();
        }
    }
}

public class DownloadFile : IDisposable
{
    /// <summary>
    /// Null after the parameterless constructor until a subclass sets it.
    /// </summary>
    protected System.Threading.Mutex dlmutex;
    protected string mutexString = "LivetubeBalloon_dl";
    protected Logger logger;

    public DownloadFile(string mutexString, Logger logger)
    {
        this.mutexString = "LivetubeBalloon_dl" + mutexString;
        this.dlmutex = new System.Threading.Mutex(false, this.mutexString);
        this.logger = logger;
    }

    public DownloadFile()
    {
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing && dlmutex != null) dlmutex.Close();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public bool Download(string url, string FileName, int TimeoutTime)
    {
        bool retVal;
        WebResponse wRes = null;
        System.IO.StreamWriter sw = null;
        try
        {
            // Polls once a second until this thread owns the mutex.
            while (dlmutex.WaitOne(0, false) == false)
            {
                System.Threading.Thread.Sleep(1000);
            }
            HttpWebRequest hReq = (HttpWebRequest)WebRequest.Create(url);
            // Reload asks the server for fresh content instead of a locally cached copy.
            hReq.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.Reload);
            hReq.Timeout = TimeoutTime;
            System.Diagnostics.Debug.WriteLine("Timeout:" + hReq.Timeout + "ms");

            hReq.UserAgent = "Livetube Balloon";

            System.Diagnostics.Debug.WriteLine("(=ﾟωﾟ)ﾉ");
            wRes = hReq.GetResponse();

            System.Diagnostics.Debug.WriteLine("(=ﾟωﾟ)ﾉ2");

            if (wRes.IsFromCache == true)
            {
                System.Diagnostics.Debug.WriteLine(FileName + " 変更なし");
                retVal = false;
            }
            else
            {
                // Decoded as UTF-8 and written with StreamWriter's default UTF-8, overwriting
                // FileName.
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                Stream receiveStream = wRes.GetResponseStream();
                StreamReader sr = new StreamReader(receiveStream, enc);
                string AtomData = sr.ReadToEnd();
                sw = new StreamWriter(FileName);
                sw.Write(AtomData);
                receiveStream.Close();
                sr.Close();
                wRes.Close();
                sw.Close();

                dlmutex.ReleaseMutex();

                retVal = true;
            }
        }
        catch (WebException e)
        {
            // Each catch releases the mutex before rethrowing; getProgramList handles only
            // WebException.
            dlmutex.ReleaseMutex();
            logger.WriteLine(" [Error] WebException " + e.Message);
            logger.WriteLine(" [Error] Response " + e.Response);
            throw (e);
        }
        catch (IOException e)
        {
            dlmutex.ReleaseMutex();
            logger.WriteLine(" [Error] IOException " + e.Message);
            throw (e);
        }
        catch (Exception)
        {
            dlmutex.ReleaseMutex();
            throw;
        }
        finally
        {
            if (wRes != null) wRes.Close();
            if (sw != null) sw.Close();
        }
        return retVal;
    }

    /// <summary>
    /// Returns true if another thread or process holds the mutex right now; otherwise it takes and
    /// releases it at once. Mutex is re-entrant, so its owner gets false.
    /// </summary>
    public bool MutexState()
    {
        if (dlmutex.WaitOne(0, false) == false)
        {
            return true;
        }
        else
        {
            dlmutex.ReleaseMutex();
            return false;
        }
    }
}
