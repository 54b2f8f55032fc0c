// Stand-in for namespaces of the game that the mod imports but uses nothing from.
namespace Klei { internal static class Placeholder { } }
namespace KSerialization { internal static class Placeholder { } }
