// Stand-in for the XGSDK platform SDK's callback base class: one virtual method per SDK result,
// which the game's subclass overrides. The SDK (XGSDK2) calls them on the main thread.
public abstract class XGSDKCallback
{
    public virtual void onInitSuccess(int code, string msg, string channelCode) { }
    public virtual void onInitFail(int code, string msg, string channelCode) { }
    public virtual void onLoginSuccess(int code, string authInfo) { }
    public virtual void onLoginFail(int code, string msg, string channelCode) { }
    public virtual void onLoginCancel(int code, string msg) { }
    public virtual void onLogoutFinish(int code, string msg) { }

    public virtual void onPaySuccess(string payResult) { }
    public virtual void onPayFail(string payResult) { }
    public virtual void onPayCancel(string payResult) { }
    public virtual void onPayOthers(string payResult) { }
    public virtual void onPayProgress(string payResult) { }

    public virtual void doExit(string msg) { }
    public virtual void onNoChannelExiter(string msg) { }

    public virtual void onSubmitScoreSuccess(int code, string msg) { }
    public virtual void onSubmitScoreFail(int code, string msg) { }
    public virtual void onSubmitAchievementSuccess(int code, string msg) { }
    public virtual void onSubmitAchievementFail(int code, string msg) { }

    public virtual void dealWithNotificationMessage(string msg) { }
    public virtual void dealWithCustomMessage(string msg) { }
    public virtual void dealWithDeviceToken(string token) { }

    public virtual void launchApp(string msg) { }
    public virtual void openUrl(string msg) { }
    public virtual void openActivity(string msg) { }
    public virtual void dealWithCustomAction(string msg) { }

    public virtual void onExchangeGiftCodeFinish(string responseInfoStr) { }
    public virtual void onSendCaptchaFinish(string responseInfoStr) { }
    public virtual void onBindMobileFinish(string responseInfoStr) { }

    public virtual void onShareSuccess(string resultInfoStr) { }
    public virtual void onShareFail(string errorInfoStr) { }

    public virtual void onXGGenericCallBack(string responseInfoStr) { }
}
