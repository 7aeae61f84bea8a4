// Stand-in for namespaces of plug-ins and libraries that some files import without using anything
// from them (a Lua binding, an app-delegate plug-in and engine/data libraries): one empty marker
// type each, so that the namespaces exist.
namespace XLua { internal class NamespaceMarker { } }
namespace AppDelegate { internal class NamespaceMarker { } }
namespace Engine { internal class NamespaceMarker { } }
namespace UI_3DEngine { internal class NamespaceMarker { } }
namespace LivingData { internal class NamespaceMarker { } }
namespace AvatarData { internal class NamespaceMarker { } }
