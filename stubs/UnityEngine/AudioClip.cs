// Stand-in for UnityEngine.AudioClip: a named sound that is never heard.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		// The blank clip of a missing asset.
		AudioClip()
		{
		}
	}
}
