// Stand-in for namespace UnityEngine.UI: five scripts name it in a using line but use none of its types.
namespace UnityEngine.UI
{
	// Keeps the namespace in the assembly.
	internal static class NamespaceMarker
	{
	}
}
