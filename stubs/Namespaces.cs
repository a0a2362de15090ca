// Stand-in for the Unity engine, written for this project: namespaces that the scripts import and
// use nothing of. Each needs one type for the import to resolve.
namespace UnityEngine.AI { static class Imported { } }
namespace UnityEngine.XR { static class Imported { } }
namespace UnityEngine.Scripting { static class Imported { } }
namespace UnityEngine.PlayerLoop { static class Imported { } }
namespace Unity.Collections { static class Imported { } }
namespace Unity.Jobs { static class Imported { } }
