// Tests share the engine stand-in's static state, so they run one at a time, each on a fresh engine.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    protected readonly string m_szTempDir;

    protected EngineTest()
    {
        // Background reads (WWW) need pool threads while the test thread steps frames.
        System.Threading.ThreadPool.SetMinThreads(8, 8);
        Host.Reset();
        Host.WriteToConsole = false;
        ClearLoads();
        m_szTempDir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(m_szTempDir);
    }

    /// Loads an earlier test's reset cut short would otherwise stay queued in the loader's statics.
    private static void ClearLoads()
    {
        ResourceLoader.s_RuningTask.Clear();
        ResourceLoader.s_lstLoadResAsync.Clear();
        ResourceLoader.s_lstCacheLoadAsyncCmd.Clear();
        ResCache.CacheAssetBundle.dicABLoading.Clear();
        ResCache.CacheAssetBundle.dicWaitingList.Clear();
        ResCache.CacheResource.s_dicCacheResource.Clear();
        ResCache.CacheResource.m_bCollect = false;
        AsyncBaseNP.AsyncBase.s_lstNormalTask.Clear();
        FtDebug.bNormalVar = false;
        Main.m_bQuit = false;
    }

    /// Steps frames until the condition holds; fails after nMaxFrames (each frame may sleep a little
    /// so that background work such as file or HTTP reads can finish).
    protected static void StepUntil(Func<bool> condition, int nMaxFrames = 300)
    {
        for (int i = 0; i < nMaxFrames; i++)
        {
            if (condition())
            {
                return;
            }
            Host.Step();
            System.Threading.Thread.Sleep(2);
        }
        Assert.True(condition(), "condition not met after " + nMaxFrames + " frames");
    }

    public virtual void Dispose()
    {
        Host.Reset();
        try { Directory.Delete(m_szTempDir, true); } catch (IOException) { }
    }
}
