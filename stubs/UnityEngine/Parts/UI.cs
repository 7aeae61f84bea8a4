// Stand-in for the Unity engine's UnityEngine.UI namespace: the code imports it but uses none of its types
// (its windows are built with NGUI), so the namespace only needs to exist.
namespace UnityEngine.UI
{
    internal static class NamespaceMarker
    {
    }
}
