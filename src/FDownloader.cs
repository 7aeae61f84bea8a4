/*
 * Downloads one HTTP resource to a local path on a background thread, resuming from partial data
 * left by an earlier run. Init stores the job, StartDownload launches DoStartDownload, and the
 * caller polls isDone, progress, error and info while the worker writes them. Partial bytes sit in
 * a temporary file beside two sidecar files that hold the remote length and the expected MD5, and
 * these decide whether the worker resumes or restarts. On success the temporary file replaces the
 * destination and the sidecars are deleted.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System.Threading;
using System;

public class FDownloader
{
    private string m_szRes;
    /// <summary>
    /// Final file path; the temporary file and both sidecar files are named by appending a suffix
    /// to it.
    /// </summary>
    private string m_szDst;
    /// <summary>
    /// Expected MD5 text; null or empty skips every hash check and is never written to the sidecar.
    /// </summary>
    private string m_szMd5;
    private const int DefaultBlockSize = 4096;
    private int m_nBlockSize = DefaultBlockSize;
    /// <summary>
    /// Worker running DoStartDownload; it is null until StartDownload runs, and whether it is alive
    /// drives isDone and the guard in Init.
    /// </summary>
    private Thread thWorkingThread;
    private string m_szError;
    /// <summary>
    /// Ratio of bytes held locally to the remote length; the worker sets it to exactly 1 once the
    /// file is in place.
    /// </summary>
    private float m_fPercent;
    private long m_nCurReceived;
    private long m_nTotalReceive;

    /// <summary>
    /// Suffixes for the partial data, the recorded remote length and the recorded expected MD5,
    /// each appended to m_szDst.
    /// </summary>
    private string m_szTmpEnd = ".FDownloaderTmp";
    private string m_szIdxEnd = ".FDownloaderIdx";
    private string m_szMd5End = ".FDownloaderMd5";


    private string m_szInfo = string.Empty;

    public FDownloader()
    {
    }

    /// <summary>
    /// Returns false without changing anything when the source or destination is empty or a
    /// previous worker is still running; otherwise it stores the new job and clears the counters
    /// and the error.
    /// </summary>
    public bool Init(string szRes, string szDst, string szMd5)
    {
        if (string.IsNullOrEmpty(szRes) || string.IsNullOrEmpty(szDst))
        {
            return false;
        }

        if (thWorkingThread != null && thWorkingThread.IsAlive)
        {
            return false;
        }
        m_szRes = szRes;
        m_szDst = szDst;
        m_nCurReceived = 0;
        m_nTotalReceive = 0;
        m_szMd5 = szMd5;
        m_szError = null;
        thWorkingThread = null;

        return true;
    }

    /// <summary>
    /// True only once a started worker has exited, whether it succeeded or failed; check error to
    /// tell which.
    /// </summary>
    public bool isDone
    {
        get
        {
            return thWorkingThread != null && !thWorkingThread.IsAlive;
        }
    }

    public float progress
    {
        get
        {
            return m_fPercent;
        }
    }

    public string error
    {
        get
        {
            return m_szError;
        }
    }

    public string info
    {
        get
        {
            return m_szInfo;
        }
    }

    public long BytesReceived
    {
        get
        {
            return m_nCurReceived;
        }
    }

    public long TotalBytesToReceive
    {
        get
        {
            return m_nTotalReceive;
        }
    }

    /// <summary>
    /// Opens the temporary file for reading and writing and creates it when absent; bCreateNew
    /// truncates it to zero so the download starts over.
    /// </summary>
    FileStream GetTmpFile(bool bCreateNew = false)
    {
        if (m_szDst == null)
        {
            return null;
        }
        return new FileStream(m_szDst + m_szTmpEnd, bCreateNew ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.ReadWrite);
    }

    /// <summary> Get the recorded Resource length </summary>
    long GetResLength()
    {
        if (m_szDst == null ||!File.Exists(m_szDst + m_szIdxEnd))
        {
            return 0;
        }
        FileStream fs = new FileStream(m_szDst + m_szIdxEnd, FileMode.Open, FileAccess.ReadWrite);
        byte[] bIdx = new byte[fs.Length];
        fs.Read(bIdx, 0, (int)fs.Length);
        fs.Close();

        string szLen = System.Text.Encoding.Default.GetString(bIdx);
        long lLen = 0;
        // Unreadable text counts as no record: the sidecar is deleted and 0 is returned, so the
        // length-mismatch restart in DoStartDownload does not fire.
        if (!long.TryParse(szLen, out lLen))
        {
            lLen = 0;
            File.Delete(m_szDst + m_szIdxEnd);
        }
      
        return lLen;
    }

    string GetResMd5()
    {
        if(m_szDst == null || !File.Exists(m_szDst + m_szMd5End))
        {
            return string.Empty;
        }
        FileStream fs = new FileStream(m_szDst + m_szMd5End, FileMode.Open, FileAccess.ReadWrite);
        byte[] bIdx = new byte[fs.Length];
        fs.Read(bIdx, 0, (int)fs.Length);
        fs.Close();
        return System.Text.Encoding.Default.GetString(bIdx);
    }

    void SetResMd5(string szMd5)
    {
        FileStream fs = new FileStream(m_szDst + m_szMd5End, FileMode.Create, FileAccess.ReadWrite);
        byte[] bIdx = System.Text.Encoding.Default.GetBytes(szMd5);
        fs.Write(bIdx, 0, bIdx.Length);
        fs.Close();
    }

    void SetResLength(long lValue)
    {
        FileStream fs = new FileStream(m_szDst + m_szIdxEnd, FileMode.Create, FileAccess.ReadWrite);
        byte[] bIdx = System.Text.Encoding.Default.GetBytes(lValue.ToString());
        fs.Write(bIdx, 0, bIdx.Length);
        fs.Close();
    }

    /// <summary>
    /// Opening and closing the temporary file here returns false for a null destination before any
    /// thread exists, and it creates the file that the worker reopens.
    /// </summary>
    public bool StartDownload()
    {
        FileStream fs = GetTmpFile();
        if (fs == null)
        {
            return false;
        }
        fs.Close();
        thWorkingThread = new Thread(DoStartDownload);
        thWorkingThread.Start();
        return true;
    }

    /// <summary>
    /// Sends a separate request only to read the response's ContentLength; returns null on success,
    /// or the exception text with lLength left at 0 on failure.
    /// </summary>
    string GetDstResLength(out long lLength)
    {
        string szError = null;
        lLength = 0;
        //get file length
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_szRes);
        try
        {
            WebResponse resp = req.GetResponse();
            lLength = resp.ContentLength;
            resp.Close();
        }
        catch (Exception e)
        {
            szError = e.ToString();
        }
        req.Abort();
        return szError;
    }

    /// <summary>
    /// An empty expected hash counts as a match, so files without an MD5 are accepted on length
    /// alone; otherwise the result comes from ToolFunction.CheckFileMd5.
    /// </summary>
    bool CheckMd5(string szMd5, string szFileName)
    {
        bool bRet = true;
        if (!string.IsNullOrEmpty(szMd5))
        {
            bRet = ToolFunction.CheckFileMd5(szMd5, szFileName);
        }
        return bRet;
    }

    /// <summary> Start Download Breakpoint</summary>
    void DoStartDownload()
    {
        FileStream fs = GetTmpFile();
        if (fs == null)
        {
            m_szError = "szDst path is not available !!";
            return;
        }
        // Positioning at the end makes every later write append after the data kept from an
        // earlier run.
        fs.Seek(0, SeekOrigin.End);
        long lRecordedLen = GetResLength();     //read the recorded length
        long lDstLen = 0;
        m_szError = GetDstResLength(out lDstLen);
        if (!string.IsNullOrEmpty(m_szError))
        {
            fs.Close();
            return;
        }
        m_nTotalReceive = lDstLen;
        if (lRecordedLen > 0 && lRecordedLen != lDstLen)    // If the remote file and local not equal , Restart download it.
        {
            fs.Close();
            fs = GetTmpFile(true);
        }
        if (fs.Length > 0 && lDstLen < fs.Length)           // If the Local file length lager than remote file length, // Restart download it
        {
            fs.Close();
            fs = GetTmpFile(true);
        }
        string szRecordedMd5 = GetResMd5();
		// The MD5 sidecar holds the hash given to the run that produced the partial data, so a
		// different hash now means those bytes belong to other content.
		if (fs.Length > 0 && !string.IsNullOrEmpty(m_szMd5) && m_szMd5 != szRecordedMd5 ) // check md5 if not equal , restart it
        {
            fs.Close();
            fs = GetTmpFile(true);
        }

        /// Record md5 for this file
        if (!string.IsNullOrEmpty(m_szMd5))
        {
            SetResMd5(m_szMd5);
        }
        m_szInfo = "[start]";
        if (fs.Length > 0 && fs.Length == lDstLen)         //local file and dst file have same length, check md5 whether same or not, Prevent file corruption process is interrupted
        {
            m_szInfo += string.Format(" [check md5 {0}]", m_szMd5);
            fs.Close();
            // Equal lengths mean nothing is left to fetch, so the file is verified instead; on
            // failure it is truncated and the code below downloads it again from byte 0.
            bool bMd5File = false;
            try
            {
                bMd5File = CheckMd5(m_szMd5, m_szDst + m_szTmpEnd);
            }
            catch(System.Exception e)
            {
                bMd5File = false;
                m_szError = "[FDownloader] ss check md5 catch exception:" + e.ToString();
            }
            if (!bMd5File)
            {
                fs = GetTmpFile(true);
                m_szInfo += " [check md5 fail]";
            }
            else
            {
                m_fPercent = 1;
                // File.Move throws when the target exists, so any older destination file is
                // deleted first.
                if (File.Exists(m_szDst))
                    File.Delete(m_szDst);
                try
                {
                    File.Move(m_szDst + m_szTmpEnd, m_szDst);
                }
                catch (Exception e)
                {
                    m_szError = "[FDownload] Move File Fail : " + e.ToString();
                    return;
                }
                if(File.Exists(m_szDst + m_szIdxEnd))
                {
                    File.Delete(m_szDst + m_szIdxEnd);
                }
                if(File.Exists(m_szDst + m_szMd5End))
                {
                    File.Delete(m_szDst + m_szMd5End);
                }
                m_szInfo += " [check md5 sucess]";
                CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "[FDownloader] Download File Finish !! " + m_szDst);
                return;
            }
        }


        m_szInfo += " [downloading ....]";

        // Start download
        byte[] bDownloadbuffer = null;
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(m_szRes);
        // Requests bytes from the current local length onward; with 4096 bytes kept and 10000
        // remote, the range starts at 4096 and progress starts at 0.4096.
        req.AddRange((int)fs.Length);
        Stream responseStream = null;
        try { responseStream = req.GetResponse().GetResponseStream(); }
        catch (Exception e) { m_szError = e.ToString(); fs.Close(); return; }
        // The length is recorded only after the server accepted the request, so the next run can
        // detect that the remote file changed.
        SetResLength(lDstLen);
        m_fPercent = (float)((double)fs.Length / lDstLen);
        m_nCurReceived = fs.Length;
        int nLen = 0;
        // The loop ends when Read returns 0 at the end of the stream, after a read error, or after
        // a write error.
        while (nLen >= 0)
        {
            try
            {
                bDownloadbuffer = new byte[m_nBlockSize];
                nLen = responseStream.Read(bDownloadbuffer, 0, bDownloadbuffer.Length);
            }
            catch (Exception e)
            {
                m_szError = e.ToString();
                CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[FDownloader] Download File Error : " + m_szError);
                nLen = 0;
            }
            if (nLen <= 0)
            {
                break;
            }
            try
            {
                // Flushing each block keeps the temporary file's length in step with what has
                // arrived, and a later run resumes from that length.
                fs.Write(bDownloadbuffer, 0, nLen); fs.Flush();
            }
            catch (Exception e)
            {
                m_szError = e.ToString();
                CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[FDownloader] Download File Error : " + m_szError);
            }
            m_nCurReceived += nLen;
            m_fPercent = (float)((double)m_nCurReceived / lDstLen);
            if (!string.IsNullOrEmpty(m_szError))
            {
                m_szInfo += " [download finish]";
                break;
            }
        }
        responseStream.Close();
        fs.Close();
        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "[FDownloader] result:" + m_nCurReceived + "  " +lDstLen);
        m_szInfo += string.Format(" [result: {0}, {1}]", m_nCurReceived, lDstLen);
        // A stream that ended early with no other error is still reported as an error; the partial
        // file and sidecars stay, so the next StartDownload resumes.
        if (m_nCurReceived != lDstLen && string.IsNullOrEmpty(m_szError))
        {
            m_szError = "[FDownloader] connection been closed !";
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[FDownloader] Download File Error : " + m_szError);
        }
        m_szInfo += string.Format(" [start check md5, filename:{0}, md5:{1}]", m_szDst + m_szTmpEnd, m_szMd5);
        bool bMd5 = false;
        try
        {
            bMd5 = CheckMd5(m_szMd5, m_szDst + m_szTmpEnd);
            m_szInfo += " [check md5 sucess]";
        }
        catch (System.Exception e)
        {
            m_szError = "[FDownloader] check md5 catch exception:" + e.ToString();
            m_szInfo += " [check md5 catch exception]";
        }
        // The data is discarded only on a hash mismatch with no other error: the temporary file is
        // truncated and both sidecars are deleted, so the next run starts from zero.
        if (!bMd5 && string.IsNullOrEmpty(m_szError))
        {
            fs = GetTmpFile(true);
            fs.Close();
            if (File.Exists(m_szDst + m_szMd5End))
                File.Delete(m_szDst + m_szMd5End);
            if (File.Exists(m_szDst + m_szIdxEnd))
                File.Delete(m_szDst + m_szIdxEnd);
            m_szError = "[FDownloader] check download file md5 fail!!";
            CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogError, "[FDownloader] Download File Error : " + m_szError);
        }
        if (!string.IsNullOrEmpty(m_szError))
        {
            return;
        }
        m_fPercent = 1;
        if(File.Exists(m_szDst))
            File.Delete(m_szDst);
        m_szInfo += " [try move file]";
        try
        {
            File.Move(m_szDst + m_szTmpEnd, m_szDst);
        }
        catch (Exception e)
        {
            m_szError = "[FDownload] Move File Fail : " + e.ToString();
            return;
        }
        m_szInfo += " [move file finish]";
        if (File.Exists(m_szDst + m_szMd5End))
        {
            File.Delete(m_szDst + m_szMd5End);
        }
        if (File.Exists(m_szDst + m_szIdxEnd))
        {
            File.Delete(m_szDst + m_szIdxEnd);
        }
        m_szInfo += "download finish!!!";
        CoreInterface.CoreDll.Log(CoreInterface.CLogType.eLogInfo, "[FDownloader] Download File ok !! " + m_szDst);
    }
}
