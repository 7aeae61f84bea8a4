// Sound through Wwise: SoundManager with the shipped Setting/Sound.tab (1: bank UI, 2: bank Scene),
// SoundObj, UISound and PlayEffectSound.
using System.IO;
using System.Reflection;
using System.Text;
using CoreInterface;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test runs StartSound and then checks, through AkSoundEngine's playing-event queries, what
/// is still playing on each channel object.
/// </summary>
public class SoundTests : EngineTest
{
    // The start scene's Wwise object and SoundManager.Init as GameWorld.Init runs it, with the bank
    // states of a fresh process.
    static GameObject StartSound()
    {
        // The test expects SoundManager's scene channel to be created under this object.
        GameObject global = new GameObject("WwiseGlobal");
        global.AddComponent<AkAudioListener>();
        // m_SoundBank is private and static; setting it to null means Init runs with no bank state
        // left from an earlier test.
        typeof(SoundManager).GetField("m_SoundBank", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        SoundManager.Init();
        return global;
    }

    /// <summary>
    /// The number of events still playing on the object.
    /// </summary>
    static int Posted(GameObject go) { return AkSoundEngine.GetPlayingEvents(go).Count; }

    [Fact]
    public void Sound_PlaysByIdOnItsChannel_AfterAsyncBankLoad_StopPauseResumeVolumeClear()
    {
        GameObject global = StartSound();
        Assert.Same(global.transform, SoundManager.m_SceneSound.transform.parent);
        Assert.Equal("WwiseUI", SoundManager.m_WwiseUI.name);
        // Init loads the UI bank before returning, while the Scene bank is loaded later, on first
        // use.
        Assert.True(AkBankManager.IsLoaded("UI"));
        Assert.Equal(0, Posted(SoundManager.m_WwiseUI));

        // The first scene play only starts the Scene bank's load, and the sound begins within five
        // steps once the bank is in.
        SoundManager.PlaySceneSound(2);
        Assert.False(AkSoundEngine.IsPlaying("Play_Scene_Effect", SoundManager.m_SceneSound));
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Scene_Effect", SoundManager.m_SceneSound), 5);
        Assert.True(AkBankManager.IsLoaded("Scene"));
        SoundManager.PlaySceneSound(2);
        // The second play posts a second event, so two are counted.
        Assert.Equal(2, Posted(SoundManager.m_SceneSound));

        SoundManager.PauseSound(2, SoundManager.m_SceneSound);
        Assert.False(AkSoundEngine.IsPlaying("Play_Scene_Effect", SoundManager.m_SceneSound));
        SoundManager.ResumeSound(2, SoundManager.m_SceneSound);
        Assert.True(AkSoundEngine.IsPlaying("Play_Scene_Effect", SoundManager.m_SceneSound));
        // Stopping id 2 on the scene channel removes both events.
        SoundManager.StopSceneSound(2, 100);
        Assert.Equal(0, Posted(SoundManager.m_SceneSound));

        SoundManager.SetSceneVolume(0.4f);
        SoundManager.SetDialogueVolume(0.3f);
        Assert.Equal(0.4f, AkSoundEngine.GetGameObjectOutputBusVolume(SoundManager.m_SceneSound));
        Assert.Equal(0.3f, AkSoundEngine.GetGameObjectOutputBusVolume(SoundManager.m_DialogueSound));
        SoundManager.SetUIVolume(0.01f);
        // At 0.01 the click posts nothing, so a very low UI volume skips the play.
        SoundManager.PlayUISound(1);
        Assert.Equal(0, Posted(SoundManager.m_WwiseUI));
        SoundManager.SetUIVolume(0.5f);
        SoundManager.PlayUISound(1);
        Assert.True(AkSoundEngine.IsPlaying("Play_UI_Click", SoundManager.m_WwiseUI));

        SoundManager.PlayDialogueSound(2);
        // Clear stops the UI and dialogue sounds and unloads both banks.
        SoundManager.Clear();
        Assert.Equal(0, Posted(SoundManager.m_WwiseUI) + Posted(SoundManager.m_DialogueSound));
        Assert.False(AkBankManager.IsLoaded("UI"));
        Assert.False(AkBankManager.IsLoaded("Scene"));
        SoundManager.PlaySceneSound(2);     // the bank loads again
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Scene_Effect", SoundManager.m_SceneSound), 5);
    }

    [Fact]
    public void SoundObj_PlaysOnItsObject_DestroyCancelsQueuedPlaysAndStopsItsSounds_UnknownIdsLogged()
    {
        StartSound();
        GameObject npc = new GameObject("Npc");
        GameObject other = new GameObject("Other");
        // Id 1 plays at once because the UI bank is loaded, while id 2 waits for the Scene bank;
        // the target gets a SoundObj.
        SoundManager.PlaySound(1, npc);
        SoundManager.PlaySound(2, npc);
        SoundManager.PlaySound(2, other);
        Assert.True(AkSoundEngine.IsPlaying("Play_UI_Click", npc));
        Assert.NotNull(npc.GetComponent<SoundObj>());

        // The npc is destroyed before the Scene bank arrives: its click stops and its queued id 2
        // never plays, even after "other" plays its own.
        Object.Destroy(npc);
        Host.Step();
        Assert.Equal(0, Posted(npc));
        StepUntil(() => AkSoundEngine.IsPlaying("Play_Scene_Effect", other), 5);
        Host.Step(2);
        Assert.Equal(0, Posted(npc));

        // Logs go to <temp>/log/Log, which is read below.
        CoreDll.LogOpenExt(Path.Combine(m_szTempDir, "log"), false);
        SoundManager.PlaySound(99);
        SoundManager.StopSound(99);
        SoundManager.PauseSound(99);
        SoundManager.ResumeSound(99);
        StringBuilder log = new StringBuilder();
        foreach (string f in Directory.GetFiles(Path.Combine(m_szTempDir, "log", "Log")))
            using (StreamReader r = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                log.Append(r.ReadToEnd());
        foreach (string name in new[] { "PlaySound", "StopSound", "PauseSound", "ResumeSound" })
            Assert.Contains(name + " Not Sound ID\t99", log.ToString());
    }

    /// <summary>
    /// Builds a widget whose UISound plays id 1, the UI click, on the given trigger.
    /// </summary>
    static GameObject Widget(UISound.Trigger trigger)
    {
        GameObject go = new GameObject(trigger.ToString());
        UISound sound = go.AddComponent<UISound>();
        sound.soundID = 1;
        sound.trigger = trigger;
        return go;
    }

    [Fact]
    public void UISound_PlaysOnItsTrigger_NotForARepeatedState_NorWhileItOrItsButtonIsDisabled()
    {
        StartSound();
        GameObject ui = SoundManager.m_WwiseUI;
        GameObject hover = Widget(UISound.Trigger.OnMouseOver);
        // Two hover-true messages in a row count once, and a click does not sound for a hover
        // trigger; after hover false, hover true plays again.
        UICamera.Notify(hover, "OnHover", true);
        UICamera.Notify(hover, "OnHover", true);
        UICamera.Notify(hover, "OnClick", null);
        Assert.Equal(1, Posted(ui));
        UICamera.Notify(hover, "OnHover", false);
        UICamera.Notify(hover, "OnHover", true);
        Assert.Equal(2, Posted(ui));

        GameObject press = Widget(UISound.Trigger.OnPress);
        // For a press trigger only the first press-true plays; the repeat and the release do not.
        UICamera.Notify(press, "OnPress", true);
        UICamera.Notify(press, "OnPress", true);
        UICamera.Notify(press, "OnPress", false);
        Assert.Equal(3, Posted(ui));
        GameObject release = Widget(UISound.Trigger.OnRelease);
        // For a release trigger only the press-false plays.
        UICamera.Notify(release, "OnPress", true);
        UICamera.Notify(release, "OnPress", false);
        Assert.Equal(4, Posted(ui));

        GameObject click = Widget(UISound.Trigger.OnClick);
        UIButton button = click.AddComponent<UIButton>();
        // A disabled button blocks the sound, and so does a disabled UISound; the sound plays only
        // when both are enabled.
        button.isEnabled = false;
        UICamera.Notify(click, "OnClick", null);
        Assert.Equal(4, Posted(ui));
        button.isEnabled = true;
        click.GetComponent<UISound>().enabled = false;
        UICamera.Notify(click, "OnClick", null);
        Assert.Equal(4, Posted(ui));
        click.GetComponent<UISound>().enabled = true;
        UICamera.Notify(click, "OnClick", null);
        Assert.Equal(5, Posted(ui));
    }

    [Fact]
    public void PlayEffectSound_StartsDisabled_PlaysEachTimeItIsEnabled()
    {
        StartSound();
        // Loads the Scene bank first so that later plays post at once.
        SoundManager.PlaySceneSound(2);
        StepUntil(() => Posted(SoundManager.m_SceneSound) == 1, 5);
        GameObject effect = new GameObject("Effect");
        // Added while inactive; activating the object leaves the component disabled and plays
        // nothing.
        effect.SetActive(false);
        effect.AddComponent<PlayEffectSound>().nSoundID = 2;
        effect.SetActive(true);
        PlayEffectSound play = effect.GetComponent<PlayEffectSound>();
        Assert.False(play.enabled);
        Assert.Equal(1, Posted(SoundManager.m_SceneSound));
        // Every time it is enabled, another event is posted: 2 and then 3.
        play.enabled = true;
        Assert.Equal(2, Posted(SoundManager.m_SceneSound));
        play.enabled = false;
        play.enabled = true;
        Assert.Equal(3, Posted(SoundManager.m_SceneSound));
    }
}
