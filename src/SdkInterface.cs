/*
 * Wraps the XGSDK2 singleton behind static methods for login, payment, sharing, exit and role
 * reporting, copying loose arguments into its entity objects. The channel ID is fetched from the
 * SDK once and cached, gaining a "_third" suffix when the SDK reports third-party payment support.
 * ReadOuterChannelInfo is a coroutine that loads a channel list from streaming assets, takes the
 * current channel from a persisted file or the SDK, and sets the flag that IsOuterChannel later
 * returns. Screenshot sharing captures the screen at end of frame, saves it as a JPEG under the
 * library path and passes that path to the SDK.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class SdkInterface : MonoBehaviour
{
    /// <summary>
    /// Set to true only by ReadOuterChannelInfo, when the current channel appears in
    /// OuterChannel.tab; nothing here sets it back to false.
    /// </summary>
    public static bool s_bIsOuterChannel = false;
    public static bool s_bIsReportData = true;
    /// <summary>
    /// Starts at class initialization and is reset by SetReportTime; GetReportLastTime measures
    /// from it.
    /// </summary>
    public static DateTime s_dReportStartTime = DateTime.Now;
    /// <summary>
    /// Used as a set of channel IDs, with every value true; null until ReadOuterChannelInfo first
    /// runs, and rebuilt on each run.
    /// </summary>
    public static Dictionary<string, bool> s_dicOuterChannel = null;
    
    /// <summary>
    /// JPEG bytes of the most recent capture, replaced on each CacheCurScreenImg call.
    /// </summary>
    static byte[] cacheScreenShotData = null;
    /// <summary>
    /// Decides whether XgExit goes to the SDK or to the Lua exit handler.
    /// </summary>
    public static bool bSdkInited = false;

    public static void QuitApplication()
    {
        Debug.Log("QuitApplication");

        // Asks the SDK to release its resources before Unity quits.
        XGSDK2.instance.releaseResource("");
        Application.Quit();
    }
    
    public static string GetChannelId()
    {
        string szChannelId = SdkInterface.XgGetChannelId();
        // Maps a null channel to an empty string, so callers such as the dictionary lookup in
        // ReadOuterChannelInfo never receive null.
        if (null == szChannelId) 
        {
            return string.Empty;
        }
        return szChannelId;
    }

    public static void Exit()
    {
        SdkInterface.QuitApplication();
    }

    public static bool IsXgSdk()
    {
        return true; 
    }

    /// <summary>
    /// Coroutine, so it must be started and allowed to finish before IsOuterChannel means anything.
    /// Order: load the channel list, choose the current channel, write the persisted channel file
    /// on first run, then compare.
    /// </summary>
    public static IEnumerator ReadOuterChannelInfo()
    {
        s_dicOuterChannel = new Dictionary<string, bool>();
        Result res = new Result();
        string szPath = Application.streamingAssetsPath + "/OuterChannel.tab";
        // Yields until Updater.ReadFile fills res; any result other than a byte array ends the
        // coroutine with an empty list and the flag unchanged.
        yield return CoroutineManager.FTStartCoroutine(Updater.ReadFile(szPath, res));
        if (!(res.objResult is byte[]))
            yield break;
        System.Text.UTF8Encoding utf8 = new System.Text.UTF8Encoding();
        string szText = utf8.GetString(res.objResult as byte[]);	
        if (null == szText)
            yield break;
        StringReader reader = new StringReader(szText);
        // One channel ID per line. ReadLine drops the line endings and blank lines are skipped, so
        // "a\r\n\r\nb" yields the entries "a" and "b"; repeated lines collapse to one entry.
        string szChannel = reader.ReadLine();
        while(szChannel != null)
        {
            if (szChannel != string.Empty)
                s_dicOuterChannel[szChannel] = true;
            szChannel = reader.ReadLine();
        }
        reader.Close();

        // The SDK channel is only the starting value; an existing MyChannel.txt replaces it below.
        string szCurChannel = GetChannelId();

        // MyChannel.txt keeps the channel recorded on the first launch. On every later launch its
        // content wins over what the SDK reports, so the outer-channel result stays tied to that
        // first channel.
        string szChannelFilePath = ToolFunction.LibarayPath +"/MyChannel.txt";
        if( File.Exists( szChannelFilePath ) )
        {
            FileStream fs = new FileStream(szChannelFilePath, FileMode.Open, FileAccess.Read);
            BinaryReader rd = new BinaryReader(fs);
            if( null == rd)
                yield break;
            byte[] btChannel = rd.ReadBytes((int)fs.Length);
            // The whole file is decoded as-is with no trimming, so a trailing newline in the file
            // would make the lookup below miss.
            szCurChannel = utf8.GetString( btChannel );
            rd.Close();
            fs.Close();
        }
        else
        {
            // First run: creates the file with the SDK channel (an empty string if the SDK had
            // none), which later runs read back.
            FileStream file = new FileStream(szChannelFilePath, FileMode.Create, FileAccess.Write);
            if( null == file )
                yield break;
            byte[] btChannel = System.Text.Encoding.Default.GetBytes( szCurChannel );
            file.Write(btChannel, 0 , btChannel.Length);
            file.Flush();
            file.Close();
        }

        // Exact, case-sensitive match against the list, because the dictionary uses the default
        // string comparer.
        if (s_dicOuterChannel.ContainsKey(szCurChannel))
            s_bIsOuterChannel = true;
    }

    public static bool IsOuterChannel()
    {
        return s_bIsOuterChannel;
    }

    public static string GetScreenShotPath()
    {
        // Single location shared by the writer in CacheCurScreenImg and the share request in
        // XgSharePhotoAsync.
        return ToolFunction.LibarayPath+ "/screen.jpg";
    }

    public static void CacheCurScreenImg(string szType)
    {
        // Copies the whole screen from the current render target; ReadPixels has to run after
        // rendering, which is why the share coroutine waits for end of frame first.
        Rect textureRect = new Rect(0, 0, Screen.width, Screen.height);
        Texture2D screenShotTexture = new Texture2D((int)textureRect.width, (int)textureRect.height);
        screenShotTexture.ReadPixels(textureRect, 0, 0);
        screenShotTexture.Apply();
        cacheScreenShotData = screenShotTexture.EncodeToJPG();
        // Only the encoded bytes are kept; the temporary texture is destroyed at once.
        Destroy(screenShotTexture);
        // Only these three type strings also write the JPEG to GetScreenShotPath, overwriting any
        // earlier file; other types keep the bytes in memory only.
        if (szType == "QZone" || szType == "QQ" || szType == "XG")
        {
            string szPath = GetScreenShotPath();
            FileStream file = new FileStream(szPath, FileMode.Create);
            file.Write(cacheScreenShotData, 0, cacheScreenShotData.Length);
            file.Flush();
            file.Close();
        }
    }

    /// <summary>
    /// These reporting entry points have empty bodies, so calling them has no effect whatever
    /// s_bIsReportData holds.
    /// </summary>
    public static void WGReportDictEvent(string name, Dictionary<string, string> data, bool isRealTime) { }
    public static void ReportDataGameStart() { }
    public static void ReportDataCheckUpdate(string errCode, string ver_addr, string Version, string check_update) { }
    public static void ReportDataDownLoad(string tarVersion, string curVersion, string errorCode, string gameerrorcode, string errorinfo, long filesize, string url, long totalFileSize) { }
    public static void ReportDataMSDKLogin(string errorCode, string appid, string serverid) { }
    public static void ReportDataSelServer(string appid, string serverid) { }
    public static void ReportDataLoadRole(string errorCode, string appid, string serverid, string role_list, int type) { }
    public static void ReportDataEnterGame(string errorCode, string appid, string serverid, string role_list) { }
    public static void ReportPayEnterGame(string g_version, string serverid, string game_level, string buy_dia_channel,
                string buy_dia_id, string pay_type_result, string buy_quantity) { }

    public static void SetReportTime()
    {
        s_dReportStartTime = DateTime.Now;
    }

    public static double GetReportLastTime()
    {
        // Milliseconds since the last SetReportTime; for example, if SetReportTime ran 1.5 seconds
        // ago this returns about 1500.
        return (DateTime.Now - s_dReportStartTime).TotalMilliseconds;
    }

    public static void SetReportIsOpen(bool bOpen)
    {
        s_bIsReportData = bOpen;
    }

    public static void XgLogin(string customParams)
    {
        XGSDK2.instance.login(customParams);
    }

    public static void XgLogout(string customParams)
    {
        XGSDK2.instance.logout(customParams);
    }

    public static void XgSwitchAccount(string customParams)
    {
        XGSDK2.instance.switchAccount(customParams);
    }

    public static void XgOpenUserCenter(string customParams)
    {
        XGSDK2.instance.openUserCenter(customParams);
    }

    public static void XgExit(string customParams)
    {
        // Before the SDK is marked initialized, exit is handed to the Lua function "Sdk:Exit"
        // instead.
        if (bSdkInited)
        {
            XGSDK2.instance.exit(customParams);
        }
        else
        {
            LuaManager.Call("Sdk:Exit");
        }
    }

	/// <summary>
	/// Cache for XgGetChannelId. A null result is not cached, so the SDK is asked again on the next
	/// call.
	/// </summary>
	static string m_sXGChannelId= null;
    public static string XgGetChannelId()
    {
		if(m_sXGChannelId!= null)
			return m_sXGChannelId;

        string channelId = XGSDK2.instance.getChannelId();

        // Checked on each uncached call; the suffix makes third-party-payment builds report a
        // separate channel, for example "abc" becomes "abc_third". A null SDK channel with support
        // becomes just "_third", because concatenating null yields the suffix alone.
        bool isThirdPartyPay = XGSDK2.instance.isMethodSupport("isThirdPartyPaymentSupport");
        if (isThirdPartyPay)
        {
            channelId = channelId + "_third";
        }

		m_sXGChannelId = channelId;
        return channelId;
    }

    public static void XgPay(string uid,
                                string productId,
                                string productName,
                                string productDesc,
                                string productUnit,
                                int productUnitPrice,
                                int productQuantity,
                                int totalAmount,
                                int payAmount,
                                string currencyName,
                                string roleId,
                                string roleName,
                                string roleLevel,
                                string roleVipLevel,
                                string serverId,
                                string zoneId,
                                string partyName,
                                string virtualCurrencyBalance,
                                string customInfo,
                                string gameTradeNo,
                                string gameCallBackURL,
                                string additionalParams)
    {
        // Each argument is copied into the PayInfo field of the same name with no checks; amounts
        // pass through as given integers.
        XGSDK2 xgsdk = XGSDK2.instance;
        XGSDKEntity.PayInfo payInfo = new XGSDKEntity.PayInfo();
        payInfo.Uid = uid;
        payInfo.ProductId = productId;
        payInfo.ProductName = productName;
        payInfo.ProductDesc = productDesc;
        payInfo.ProductUnit = productUnit;
        payInfo.ProductUnitPrice = productUnitPrice;
        payInfo.ProductQuantity = productQuantity;
        payInfo.TotalAmount = totalAmount;
        payInfo.PayAmount = payAmount;
        payInfo.CurrencyName = currencyName;
        payInfo.RoleId = roleId;
        payInfo.RoleName = roleName;
        payInfo.RoleLevel = roleLevel;
        payInfo.RoleVipLevel = roleVipLevel;
        payInfo.ServerId = serverId;
        payInfo.ZoneId = zoneId;
        payInfo.PartyName = partyName;
        payInfo.VirtualCurrencyBalance = virtualCurrencyBalance;
        payInfo.CustomInfo = customInfo;
        payInfo.GameTradeNo = gameTradeNo;
        payInfo.GameCallBackURL = gameCallBackURL;
        payInfo.AdditionalParams = additionalParams;
        
        xgsdk.pay(payInfo);
    }

    /// <summary>
    /// 上报进入游戏
    /// createTime	角色创建时间
    /// uid	        渠道账号登录返回的ID
    /// roleId	    角色Id
    /// roleName	角色名
    /// roleLevel	角色等级
    /// roleFaction	角色所属角色类型
    /// roleVipLevel	vip等级
    /// serverId	游戏服务器id
    /// serverName	游戏服务器名称
    /// gold	    角色拥有的虚拟币数量
    /// kinId	    帮派Id
    /// gender	    性别
    /// </summary>
    public static void XgOnEnterGame(string createTime, string uid, string roleId, string roleName, string roleLevel, string roleFaction,
        string roleVipLevel, string serverId, string serverName, string gold, string kinId, string gender)
    {
        // Mapping shared with XgOnRoleLevelup and XgOnCreateRole: roleFaction goes to RoleType,
        // kinId to PartyName, gold to Balance, and the zone fields reuse the server ID and name.
        // Changing one method means changing all three to keep the reports consistent.
        XGSDKEntity.RoleInfo role = new XGSDKEntity.RoleInfo();
        role.Uid = uid;
        role.RoleId = roleId;
        role.RoleLevel = roleLevel;
        role.RoleName = roleName;
        role.RoleVipLevel = roleVipLevel;
        role.ServerId = serverId;
        role.ServerName = serverName;
        role.RoleType = roleFaction;
        role.ZoneId = serverId;
        role.ZoneName = serverName;
        role.RoleCreateTime = createTime;
        role.PartyName = kinId;
        role.Balance = gold;
        role.Gender = gender;
        XGSDK2.instance.onEnterGame(role);
    }


    /// <summary>
    /// 上报角色升级
    /// createTime	角色创建时间
    /// uid	        渠道账号登录返回的ID
    /// roleId	    角色Id
    /// roleName	角色名
    /// roleLevel	角色等级
    /// roleFaction	角色所属角色类型
    /// roleVipLevel	vip等级
    /// serverId	游戏服务器id
    /// serverName	游戏服务器名称
    /// gold	    角色拥有的虚拟币数量
    /// kinId	    帮派Id
    /// gender	    性别
    /// </summary>
    public static void XgOnRoleLevelup(string createTime, string uid, string roleId, string roleName, string roleLevel, string roleFaction,
        string roleVipLevel, string serverId, string serverName, string gold, string kinId, string gender)
    {
        // Same field mapping as XgOnEnterGame; only the SDK event differs.
        XGSDKEntity.RoleInfo role = new XGSDKEntity.RoleInfo();
        role.Uid = uid;
        role.RoleId = roleId;
        role.RoleLevel = roleLevel;
        role.RoleName = roleName;
        role.RoleVipLevel = roleVipLevel;
        role.ServerId = serverId;
        role.ServerName = serverName;
        role.RoleType = roleFaction;
        role.ZoneId = serverId;
        role.ZoneName = serverName;
        role.RoleCreateTime = createTime;
        role.PartyName = kinId;
        role.Balance = gold;
        role.Gender = gender;
        XGSDK2.instance.onRoleLevelup(role);
    }

    /// <summary>
    /// 上报创建角色
    /// createTime	角色创建时间
    /// uid	        渠道账号登录返回的ID
    /// roleId	    角色Id
    /// roleName	角色名
    /// roleLevel	角色等级
    /// roleFaction	角色所属角色类型
    /// roleVipLevel	vip等级
    /// serverId	游戏服务器id
    /// serverName	游戏服务器名称
    /// gold	    角色拥有的虚拟币数量
    /// kinId	    帮派Id
    /// gender	    性别
    /// </summary>
    public static void XgOnCreateRole(string createTime, string uid, string roleId, string roleName, string roleLevel, string roleFaction,
        string roleVipLevel, string serverId, string serverName, string gold, string kinId, string gender)
    {
        // Same field mapping as XgOnEnterGame; only the SDK event differs.
        XGSDKEntity.RoleInfo role = new XGSDKEntity.RoleInfo();
        role.Uid = uid;
        role.RoleId = roleId;
        role.RoleLevel = roleLevel;
        role.RoleName = roleName;
        role.RoleVipLevel = roleVipLevel;
        role.ServerId = serverId;
        role.ServerName = serverName;

        role.RoleType = roleFaction;
        role.ZoneId = serverId;
        role.ZoneName = serverName;

        role.RoleCreateTime = createTime;
        role.PartyName = kinId;
        role.Balance = gold;
        role.Gender = gender;

        XGSDK2.instance.onCreateRole(role);
    }

    public static void XgExchangeGiftCode(string uid,string roleId,string zoneId,string serverId, string cdkey)
    {
        // Passes the gift code and identifiers straight to the SDK.
        XGSDK2.instance.exchangeGiftCode(uid, roleId, zoneId, serverId, cdkey);
    }

    public static void XgCallMethod(string szMethodName, string szParam, string szCustomInfo)
    {
        // Generic pass-through for SDK methods that have no dedicated wrapper.
        XGSDK2.instance.callXGMethod(szMethodName, szParam, szCustomInfo);
    }

    public static void XgShareInfo(string uid, string roleId, string shareChannel, string shareLinkUrl, string shareTitle, string shareCaption, string shareContent, string sharePictureUrl, string ext)
    {
        // Link share with no screenshot; unlike XgSharePhoto, SharePicturePath is left unset.
        XGSDKEntity.ShareInfo shareInfo = new XGSDKEntity.ShareInfo();
        shareInfo.Uid = uid;
        shareInfo.RoleId = roleId;
        shareInfo.ShareChannel = shareChannel;
        shareInfo.ShareLinkUrl = shareLinkUrl;
        shareInfo.ShareTitle = shareTitle;
        shareInfo.ShareCaption = shareCaption;
        shareInfo.ShareContent = shareContent;
        shareInfo.SharePictureUrl = sharePictureUrl;
        shareInfo.Ext = ext;
        XGSDK2.instance.xgShareViaChannel(shareInfo);
    }

    public static void XgSharePhoto(string uid, string roleId, string shareChannel, string shareLinkUrl, string shareTitle, string shareCaption, string shareContent, string sharePictureUrl, string ext)
    {
        // Returns at once; the capture and the share request happen later, inside the coroutine.
        CoroutineManager.FTStartCoroutine(XgSharePhotoAsync(uid, roleId, shareChannel, shareLinkUrl, shareTitle, shareCaption, shareContent, sharePictureUrl, ext));
    }
    static IEnumerator XgSharePhotoAsync(string uid, string roleId, string shareChannel, string shareLinkUrl, string shareTitle, string shareCaption, string shareContent, string sharePictureUrl, string ext)
    {
        // Waits until the frame has been rendered so ReadPixels captures a complete image.
        yield return new WaitForEndOfFrame();
        // The "XG" type makes CacheCurScreenImg also write the file that SharePicturePath points
        // to below.
        SdkInterface.CacheCurScreenImg("XG");
        string screenShotPath = SdkInterface.GetScreenShotPath();
        XGSDKEntity.ShareInfo shareInfo = new XGSDKEntity.ShareInfo();
        shareInfo.SharePicturePath = screenShotPath;
        shareInfo.Uid = uid;
        shareInfo.RoleId = roleId;
        shareInfo.ShareChannel = shareChannel;
        shareInfo.ShareLinkUrl = shareLinkUrl;
        shareInfo.ShareTitle = shareTitle;
        shareInfo.ShareCaption = shareCaption;
        shareInfo.ShareContent = shareContent;
        shareInfo.SharePictureUrl = sharePictureUrl;
        shareInfo.Ext = ext;
        XGSDK2.instance.xgShareViaChannel(shareInfo);
    }
}
