// Stand-in for engine namespaces that the game imports but uses nothing from (the engine is not available here).
namespace UnityEngine.Diagnostics { public enum ForcedCrashCategory { AccessViolation } }
namespace UnityEngine.SocialPlatforms.Impl { public class LocalUser { } }
