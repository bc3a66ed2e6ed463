// Stand-in for UnityEngine.TouchScreenKeyboard: the open keyboard gets its text from the player's `type` input line.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType
	{
		Default = 0,
		ASCIICapable = 1,
	}

	public class TouchScreenKeyboard
	{
		// The keyboard last opened; the player types into it.
		internal static TouchScreenKeyboard current;

		public string text;
		public bool active;
		public bool done;
		public bool wasCanceled;

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard();
			k.text = text ?? "";
			k.active = true;
			current = k;
			return k;
		}

		// Types the text and closes the keyboard with it.
		internal static bool Type(string text)
		{
			TouchScreenKeyboard k = current;
			if (k == null || !k.active) return false;
			k.text = text;
			k.active = false;
			k.done = true;
			current = null;
			return true;
		}
	}
}
