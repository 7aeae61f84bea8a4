/*
 * Downloads one URL or local file through WWW inside a coroutine that CoroutineManager runs. It
 * gives up with an error if no progress shows within the timeout. The properties read the current
 * request and return null or 0 while there is none.
 */
using UnityEngine;
using System.Collections;

public class Downloader
{
    private WWW www;
    private string szError;
    private float fTimeout;
    private string szUrl;
    private float fCurTime;

    public Downloader(string szUrl, float fTimeout = 5.0f)
    {
        this.szUrl = szUrl;
        this.fTimeout = fTimeout;
    }

    public string url
    {
        get
        {
            return szUrl;
        }
    }

    public float timeout
    {
        get
        {
            return fTimeout;
        }
    }

    public byte[] bytes
    {
        get
        {
            return www == null ? null : www.bytes;
        }
    }

    public string text
    {
        get
        {
            return www == null ? null : www.text;
        }
    }

    public float progress
    {
        get
        {
            return www == null ? 0F : www.progress;
        }
    }

    public string error
    {
        get
        {
            // A timeout message takes the place of the request's own error; after a timeout, www
            // is null anyway.
            if (szError != null)
                return szError;
            else
                return www == null ? null : www.error;
        }
    }

    // Download specified by "URL" or "local file path". It'll be asynchronously done in the background.
    private IEnumerator DoStartDownload()
    {
        // Resets the elapsed time and the last error so the same Downloader can start again.
        Clear();

        www = new WWW(url);

        Debug.Log("download file " + url);

        //监视服务器超时.
        while (www.progress < 0.0001 && !www.isDone)
        {
            // Time is counted only while progress stays near zero; once data starts to arrive the
            // loop ends and there is no time limit left. A timeout of 5 allows about 50 waits of
            // 0.1 seconds.
            if (fCurTime >= fTimeout)
            {
                www.Dispose();
                www = null;
                szError = "download " + szUrl + " time out !";
                yield break;
            }
            fCurTime += 0.1F;
            yield return new WaitForSeconds(0.1F);
        }

        // Waits until the request is fully done, whether it succeeded or failed.
        yield return www;
    }

    // Download specified by "URL" or "local file path". It'll be asynchronously done in the background.
    public UnityEngine.Coroutine StartDownload()
    {
        // The coroutine it returns can be yielded on to wait until the download has ended or timed
        // out.
        return CoroutineManager.FTStartCoroutine(DoStartDownload());
    }

    private void Clear()
    {
        if (www != null)
        {
            www.Dispose();
            www = null;
        }
        fCurTime = 0.0F;
        szError = null;
    }

    public void Close()
    {
        Clear();
    }
}
