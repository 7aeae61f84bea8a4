/*
 * Information about a loaded object passed along with a finished asset-bundle load
 * (ResCache.OnAssetBundleLoad). A class, so that handlers taking (object, object) bind to that
 * delegate; the loaders pass null when they have nothing to add.
 */
namespace CoreInterface
{
    public class ObjectInfo
    {
    }
}
