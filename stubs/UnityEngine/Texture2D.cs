// Stand-in for UnityEngine.Texture2D: takes its size from the image it is given; nothing is decoded.
namespace UnityEngine
{
	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
		}

		// The blank texture of a missing asset.
		Texture2D() : this(2, 2)
		{
		}

		// Takes the size from a PNG or JPEG header; other data leaves an 8x8 texture, as Unity's
		// red "?" image is.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			if (ImageSize(data, out w, out h))
			{
				m_Width = w;
				m_Height = h;
				return true;
			}
			m_Width = 8;
			m_Height = 8;
			return false;
		}

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					byte marker = d[i + 1];
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public enum TextureFormat
	{
		RGBA32 = 4
	}
}
