// Stand-in for the XGSDK platform SDK's entity classes: the payment, role-report and share requests
// the game fills in and hands to XGSDK2.
namespace XGSDKEntity
{
    public class PayInfo
    {
        public string Uid;
        public string ProductId;
        public string ProductName;
        public string ProductDesc;
        public string ProductUnit;
        public int ProductUnitPrice;
        public int ProductQuantity;
        public int TotalAmount;
        public int PayAmount;
        public string CurrencyName;
        public string RoleId;
        public string RoleName;
        public string RoleLevel;
        public string RoleVipLevel;
        public string ServerId;
        public string ZoneId;
        public string PartyName;
        public string VirtualCurrencyBalance;
        public string CustomInfo;
        public string GameTradeNo;
        public string GameCallBackURL;
        public string AdditionalParams;
    }

    public class RoleInfo
    {
        public string Uid;
        public string RoleId;
        public string RoleLevel;
        public string RoleName;
        public string RoleVipLevel;
        public string ServerId;
        public string ServerName;
        public string RoleType;
        public string ZoneId;
        public string ZoneName;
        public string RoleCreateTime;
        public string PartyName;
        public string Balance;
        public string Gender;
    }

    public class ShareInfo
    {
        public string Uid;
        public string RoleId;
        public string ShareChannel;
        public string ShareLinkUrl;
        public string ShareTitle;
        public string ShareCaption;
        public string ShareContent;
        public string SharePictureUrl;
        public string SharePicturePath;
        public string Ext;
    }
}
