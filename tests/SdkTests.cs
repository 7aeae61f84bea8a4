/*
 * Checks the SDK bridge in SdkInterface: bootstrap through an MSDKMessage component, forwarding of
 * sign-in, payment and exit results to Lua hooks on the Sdk table, the cached channel id, and
 * screenshots written to the path GetScreenShotPath reports.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SdkTests : EngineTest
{
    [Fact]
    public void Sdk_BootstrapInitsAndResultsReachLua_SignInAndPaymentNeverSucceed()
    {
        // Clearing bSdkInited lets the test see the bootstrap set it again.
        SdkInterface.bSdkInited = false;
        LuaManager.Init();
        LuaManager.m_Lua.DoString(
            "log = {} Sdk = {} " +
            "function Sdk:OnXGLoginFail(code, msg, ch) log[#log + 1] = 'loginfail:' .. ch end " +
            "function Sdk:OnXGPayFail(r) log[#log + 1] = 'payfail' end " +
            "function Sdk:OnXGPaySuccess(r) log[#log + 1] = 'PAID' end " +
            "function Sdk:Exit() log[#log + 1] = 'exit' end");

        SdkInterface.XgExit("");                         // before init: Lua's Sdk:Exit
        // Adding MSDKMessage starts initialisation, which completes within two stepped frames.
        new GameObject("MainObj").AddComponent<MSDKMessage>();
        Host.Step(2);
        Assert.True(SdkInterface.bSdkInited);

        SdkInterface.XgLogin("");
        SdkInterface.XgPay("uid", "product", "name", "desc", "unit", 100, 1, 100, 100, "CNY", "role", "name", "1", "0", "srv", "srv", "party", "0", "info", "trade", "", "");
        Host.Step(2);
        string szLog = (string)LuaManager.m_Lua.DoString("return table.concat(log, ',')")[0];
        // Lua's log holds the exit from before init, then a sign-in failure carrying the channel
        // id and a payment failure; the PAID hook never runs.
        Assert.Equal("exit,loginfail:" + XGSDK2.instance.getChannelId() + ",payfail", szLog);
    }

    [Fact]
    public void ChannelId_GetsThirdSuffixWhereThirdPartyPaymentIsSupported_AndIsCached()
    {
        FieldInfo cache = typeof(SdkInterface).GetField("m_sXGChannelId", BindingFlags.NonPublic | BindingFlags.Static);
        // The channel id is cached in a private static, cleared here and in finally so each run
        // computes it fresh.
        cache.SetValue(null, null);
        XGSDK2.supportedMethods.Add("isThirdPartyPaymentSupport");
        try
        {
            Assert.Equal(XGSDK2.instance.getChannelId() + "_third", SdkInterface.GetChannelId());
            XGSDK2.supportedMethods.Remove("isThirdPartyPaymentSupport");
            // Once cached, the _third suffix stays even after the support is withdrawn.
            Assert.Equal(XGSDK2.instance.getChannelId() + "_third", SdkInterface.GetChannelId());
        }
        finally
        {
            XGSDK2.supportedMethods.Remove("isThirdPartyPaymentSupport");
            cache.SetValue(null, null);
        }
    }

    [Fact]
    public void SharePhotoAndScreenCache_WriteTheScreenshotToTheLibraryPath()
    {
        Host.PersistentDataPath = m_szTempDir;
        SdkInterface.XgSharePhoto("uid", "role", "QQ", "url", "title", "caption", "content", "", "ext");
        Host.Step(3);
        Assert.True(File.Exists(SdkInterface.GetScreenShotPath()));
        // CacheCurScreenImg writes the file again after it has been deleted.
        File.Delete(SdkInterface.GetScreenShotPath());
        SdkInterface.CacheCurScreenImg("XG");
        Assert.True(File.Exists(SdkInterface.GetScreenShotPath()));
    }
}
