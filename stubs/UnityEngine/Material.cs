// Stand-in for UnityEngine.Material: keeps the shader, colours, floats and textures set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each set value in a dictionary per kind, keyed by property name. The shader is only
	/// held, never read, so an unset property gives a fixed default here (white, 0, null, zero
	/// offset, unit scale). In Unity it would give the shader's own default.
	/// </summary>
	public class Material : Object
	{
		Shader m_Shader;
		// The renderer whose own copy this is (Renderer.material).
		internal Renderer instanceOwner;
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		// A copy with the same shader and properties.
		public Material(Material source)
		{
			name = source.name;
			m_Shader = source.m_Shader;
			colors = new Dictionary<string, Color>(source.colors);
			floats = new Dictionary<string, float>(source.floats);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		// The blank material of a missing asset.
		Material()
		{
			m_Shader = new Shader();
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

		// An unset colour reads white, as a fresh material's tint does.
		public Color GetColor(string propertyName)
		{
			Color c;
			return colors.TryGetValue(propertyName, out c) ? c : Color.white;
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}

		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }

		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 v;
			return scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
		}
	}
}
