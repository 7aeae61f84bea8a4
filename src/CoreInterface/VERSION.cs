/*
 * Language/region build of the client, held in CoreDll.g_Version. The order is the one
 * VersionCtrl.CheckVersion indexes its flags by (tx, vn, hk, tw, en, xm, kor).
 */
namespace CoreInterface
{
    public enum VERSION
    {
        version_tx = 0,
        version_vn = 1,
        version_hk = 2,
        version_tw = 3,
        version_en = 4,
        version_xm = 5,
        version_kor = 6,
    }
}
