// Stand-in for UnityEngine.TextMesh: keeps the text and colour set on it.
namespace UnityEngine
{
	public sealed class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
	}
}
