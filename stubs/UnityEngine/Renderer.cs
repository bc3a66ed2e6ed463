// Stand-in for UnityEngine.Renderer: keeps its materials and on/off state; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] mats = new Material[0];
		bool filled;

		public bool enabled = true;

		public Material sharedMaterial
		{
			get
			{
				Material[] m = Mats();
				return m.Length > 0 ? m[0] : null;
			}
			set
			{
				Mats();
				if (mats.Length == 0) mats = new Material[1];
				mats[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])Mats().Clone(); }
			set { mats = value != null ? (Material[])value.Clone() : new Material[0]; filled = true; }
		}

		// This renderer's own copy of its material, made on first use, as in Unity.
		public Material material
		{
			get
			{
				Instance();
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				if (value != null) value.instanceOwner = this;
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				foreach (Material m in mats)
					if (m != null) m.instanceOwner = this;
			}
		}

		// A missing asset's renderer held one material, with its texture.
		Material[] Mats()
		{
			if (!filled)
			{
				filled = true;
				if (mats.Length == 0 && go != null && go.placeholder)
				{
					Material m = (Material)Placeholders.CreateBlank(typeof(Material), go.name);
					// Its art: a blank texture of the object's name.
					m.mainTexture = (Texture)Placeholders.CreateBlank(typeof(Texture2D), go.name);
					mats = new Material[] { m };
				}
			}
			return mats;
		}

		// A clone shares its original's materials until it asks for its own.
		void Instance()
		{
			Material[] m = Mats();
			for (int i = 0; i < m.Length; i++)
			{
				if (m[i] == null || m[i].instanceOwner == this) continue;
				Material copy = new Material(m[i]);
				copy.name = m[i].name + " (Instance)";
				copy.instanceOwner = this;
				m[i] = copy;
			}
		}
	}
}
