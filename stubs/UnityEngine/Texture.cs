// Stand-in for UnityEngine.Texture: a texture's size and sampling settings.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int anisoLevel = 1;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public int width
		{
			get { return m_Width; }
		}

		public int height
		{
			get { return m_Height; }
		}
	}

	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}
}
