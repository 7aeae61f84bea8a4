/*
 * Turns each SDK result into an action: start-up results set a shared ready flag and are written
 * to the Unity log, while sign-in, purchase, exit, gift-code, share and generic results are
 * forwarded by name (such as Sdk:OnXGLoginSuccess) through LuaManager.Call, with the SDK's
 * arguments passed on unchanged. Results with empty overrides arrive and are dropped. The class
 * keeps no state of its own; the only shared state it touches is SdkInterface.bSdkInited.
 */
using UnityEngine;

public class XGSDKCallbackImpl : XGSDKCallback
{
	//----------------------这里是 SDK 初始化的回调-------------------------
	public override void onInitSuccess(int code, string msg, string channelCode)
	{ 
		// Only the success path sets this flag; onInitFail leaves it unchanged, so a failed
		// start-up never marks the SDK as ready.
		SdkInterface.bSdkInited = true;
		Debug.Log("xgsdk onInitSuccess!!!");
		Debug.Log(msg);
		Debug.Log(code);
		Debug.Log(channelCode);
	}
	public override void onInitFail(int code, string msg, string channelCode)
	{
		Debug.Log("xgsdk onInitFail!!!");
		Debug.Log(msg);
		Debug.Log(code);
		Debug.Log(channelCode);
	}
	//----------------------end------------------------------

	//------------------这里是 SDK 登录的回调----------------
	public override void onLoginSuccess(int code, string authInfo)
	{
        // The code and authInfo go to Lua exactly as they arrived; nothing here parses or checks
        // them.
        LuaManager.Call("Sdk:OnXGLoginSuccess", code, authInfo);
	}
	public override void onLoginFail(int code, string msg, string channelCode)
	{
        LuaManager.Call("Sdk:OnXGLoginFail", code, msg, channelCode);
	}
	public override void onLoginCancel(int code, string msg)
	{
        LuaManager.Call("Sdk:OnXGLoginCancel", code, msg);
	}
	public override void onLogoutFinish(int code, string msg)
	{
		LuaManager.Call("Sdk:OnXGLogoutFinish", code, msg);
	}
	//----------------------end------------------------------

	//------------------这里是 SDK 支付的回调----------------
	public override void onPaySuccess(string payResult)
	{
        // All five payment outcomes carry one payResult string, and Lua tells them apart only by
        // which Sdk function name is called.
        LuaManager.Call("Sdk:OnXGPaySuccess", payResult);
	}
	public override void onPayFail(string payResult)
	{
        LuaManager.Call("Sdk:OnXGPayFail", payResult);
	}
	public override void onPayCancel(string payResult)
	{
        LuaManager.Call("Sdk:OnXGPayCancel", payResult);
	}
    public override void onPayOthers(string payResult)
    {
        LuaManager.Call("Sdk:OnXGPayOthers", payResult);
    }
    public override void onPayProgress(string payResult)
    {
        LuaManager.Call("Sdk:OnXGPayProgress", payResult);
    }
	//------------------ 这里是 SDK 退出游戏的回调 ------------
    public override void doExit(string msg)
    {
        // Nothing on the C# side quits the application; ending the game is left entirely to the
        // Lua handler.
        LuaManager.Call("Sdk:DirectExit", msg);
    }
    public override void onNoChannelExiter(string msg)
    {
        // Unlike every other forwarded callback, this one drops msg and calls the Lua function
        // with no arguments.
        LuaManager.Call("Sdk:OnNoChannelExit");
    }
	//----------------------end------------------------------

	//----------------------这里是 SDK 游戏服务的 回调-------------------------
	public override void onSubmitScoreSuccess(int code, string msg)
	{
	}
	public override void onSubmitScoreFail(int code, string msg)
	{
	}
	public override void onSubmitAchievementSuccess(int code, string msg)
	{
	}
	public override void onSubmitAchievementFail(int code, string msg)
	{
	}
	//----------------------end------------------------------

	//----------------------这里是 SDK 推送服务的 回调-------------------------
	public override void dealWithNotificationMessage(string msg)
	{
	}
	public override void dealWithCustomMessage(string msg)
	{
	}
	public override void dealWithDeviceToken(string token)
	{
	}
	//----------------------end------------------------------

	//----------------------这里是 SDK 跳转服务 回调-------------------------
	public override void launchApp(string msg)
	{
	}
	public override void openUrl(string msg)
	{
	}
	public override void openActivity(string msg)
	{
	}
	public override void dealWithCustomAction(string msg)
	{
	}
	//----------------------end------------------------------
	
	//----------------------这里是 SDK 兑换码绑定手机 平台功能 回调-------------------------
	public override void onExchangeGiftCodeFinish(string responseInfoStr)
	{
		// Of the three platform results in this group, only the gift-code result reaches Lua; the
		// captcha and phone-binding results are discarded.
		LuaManager.Call("Sdk:OnXGExchangeGiftCodeFinish", responseInfoStr);
	}
	public override void onSendCaptchaFinish(string responseInfoStr)
	{
	}
	public override void onBindMobileFinish(string responseInfoStr)
	{
	}
	//----------------------end------------------------------

    //分享成功和分享失败回调
    public override void onShareSuccess(string resultInfoStr)
    {
        // The Lua name ends in Succeed, not Success as in the login and pay names, so a rename on
        // either side must keep them matched.
        LuaManager.Call("Sdk:OnXGShareSucceed", resultInfoStr);
    }
    public override void onShareFail(string errorInfoStr)
    {
        LuaManager.Call("Sdk:OnXGShareFail", errorInfoStr);
    }

	//通用通知渠道接口
    public override void onXGGenericCallBack(string responseInfoStr)
    {
        // The Lua name spells Callback with a lowercase b, unlike this method's name.
        LuaManager.Call("Sdk:OnXGGenericCallback", responseInfoStr);
    }
}
