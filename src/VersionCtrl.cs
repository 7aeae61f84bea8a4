/*
 * Component whose CheckVersion returns the inspector flag that matches the current
 * CoreDll.g_Version.
 */
using UnityEngine;
using CoreInterface;
//加工版本控制器

public class VersionCtrl:MonoBehaviour
{
   //异次元版本
   public bool version_tx;
   //越南版本
   public bool version_vn;
   //香港版本
   public bool  version_hk;
   //台湾版本
   public bool version_tw;
   //英文版本
   public bool version_en;
   //正式版本
   public bool version_xm;
   public bool version_kor;



   /// <summary>
   /// 是否隐藏根据版本判断
   /// </summary>
   public bool CheckVersion()
   {
       // The flag order must follow the numeric values of g_Version; a value outside 0 to 6 throws
       // IndexOutOfRangeException.
       bool[] abVersion = new bool[7]{version_tx, version_vn, version_hk, version_tw, version_en,version_xm,version_kor};
       return abVersion[(int)CoreDll.g_Version];
   }
}
