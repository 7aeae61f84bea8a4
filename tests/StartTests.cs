/*
 * Checks three parts of the start scene: the Launcher splash fades in, holds and fades out before
 * handing over to the main object; the Coroutine handle runs, pauses, resumes and stops a
 * coroutine and reports how it finished; and Tips reads its table from StreamingAssets. Each test
 * moves frames with Host.Step and checks state between steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void Splash_FadesInHoldsFadesOut_ThenActivatesMainObjAndDestroysItself()
    {
        GameObject mainObj = new GameObject("MainObj");
        mainObj.SetActive(false);
        GameObject splash = new GameObject("Splash");
        Launcher launcher = splash.AddComponent<Launcher>();
        launcher.mTexture = splash.AddComponent<UITexture>();
        launcher.MainObj = mainObj;
        // The times are in frames: alpha rises by 1/30 a frame to 1 at frame 30, stays at 1
        // through frame 89, and then falls to 0 at frame 120, so frame 100 gives 1 − 10/30.
        launcher.StartTime = 30;
        launcher.ShowTime = 60;
        launcher.EndTime = 30;

        List<float> alphas = new List<float>();
        for (int nFrame = 0; nFrame <= 120; nFrame++)
        {
            Host.Step();
            alphas.Add(launcher.mTexture.alpha);
        }
        Assert.Equal(0f, alphas[0], 3);
        Assert.Equal(15f / 30f, alphas[15], 3);
        Assert.Equal(29f / 30f, alphas[29], 3);
        Assert.Equal(1f, alphas[30], 3);
        Assert.Equal(1f, alphas[89], 3);
        Assert.Equal(1f - 10f / 30f, alphas[100], 3);
        Assert.Equal(0f, alphas[120], 3);
        Assert.False(mainObj.activeSelf);

        Host.Step();    // frame 121: hand-over
        // The main object is switched on one frame after the hand-over, and the splash is
        // destroyed; "splash == null" uses Unity's check for destroyed objects.
        Host.Step();
        Assert.True(mainObj.activeSelf);
        Assert.True(splash == null);
    }

    /// <summary>
    /// Raises counter[0] once a frame. An iterator cannot take a ref parameter, so a one-element
    /// array carries the count back to the test.
    /// </summary>
    private static IEnumerator Count(int[] counter, int nSteps)
    {
        for (int i = 0; i < nSteps; i++)
        {
            counter[0]++;
            yield return null;
        }
    }

    [Fact]
    public void CoroutineHandle_RunsPausesResumesStops_AndTellsHowItFinished()
    {
        int[] counter = new int[1];
        List<bool> finished = new List<bool>();
        // Without a second argument the coroutine starts at once.
        Coroutine co = new Coroutine(Count(counter, 100));
        co.Finished += finished.Add;
        Host.Step(3);
        Assert.True(co.Running);
        int nBefore = counter[0];
        Assert.True(nBefore > 0);

        co.Pause();
        // While paused the count stays the same.
        Host.Step(3);
        Assert.True(co.Paused);
        Assert.Equal(nBefore, counter[0]);

        co.Unpause();
        Host.Step(2);
        Assert.True(counter[0] > nBefore);

        // Stop ends the coroutine at once, and Finished is called once with true.
        co.Stop();
        int nStopped = counter[0];
        Host.Step(2);
        Assert.False(co.Running);
        Assert.Equal(nStopped, counter[0]);
        Assert.Equal(new List<bool> { true }, finished);

        // One that runs out says so with manual false.
        Coroutine shortOne = new Coroutine(Count(new int[1], 2), false);
        List<bool> shortFinished = new List<bool>();
        shortOne.Finished += shortFinished.Add;
        // Created with false, it does not run until Start is called.
        Host.Step(3);
        Assert.Empty(shortFinished);
        shortOne.Start();
        Host.Step(5);
        Assert.False(shortOne.Running);
        // Running out on its own reports false.
        Assert.Equal(new List<bool> { false }, shortFinished);
    }

    [Fact]
    public void Tips_ReadFromStreamingAssetsThroughWWW_UnknownIdEmpty_RepeatedIdKeepsFirst()
    {
        Host.StreamingAssetsPath = m_szTempDir;
        File.WriteAllText(Path.Combine(m_szTempDir, "Tips.tab"),
            "nId\tszTips\n9001\tFirst text\n9002\tOther\n9001\tSecond text\nbad\tskipped\n");

        bool bDone = false;
        // Wrap sets bDone only after Tips.Init has finished.
        CoroutineManager.FTStartCoroutine(Wrap(Tips.Init(), () => bDone = true));
        StepUntil(() => bDone, 3000);

        // The first row for a repeated id wins, an unknown id gives "", and the repeat is logged.
        Assert.Equal("First text", Tips.GetTips(9001));
        Assert.Equal("Other", Tips.GetTips(9002));
        Assert.Equal("", Tips.GetTips(9999));
        Assert.Contains(Host.Log, l => l.Contains("Repeat TipId :9001"));
    }

    private static IEnumerator Wrap(IEnumerator inner, System.Action done)
    {
        // Yielding the started coroutine makes Wrap wait until inner ends before it calls done.
        yield return CoroutineManager.FTStartCoroutine(inner);
        done();
    }
}
