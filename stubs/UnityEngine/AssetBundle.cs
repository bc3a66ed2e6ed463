// Stand-ins for UnityEngine.AssetBundle and AssetBundleRequest: no bundles on the player, so each asset is a blank placeholder.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			if (type == typeof(GameObject)) r.asset = Placeholders.Make(name, true);
			else if (typeof(Component).IsAssignableFrom(type)) r.asset = Placeholders.Make(name, true).GetComponent(type);
			else r.asset = Placeholders.CreateBlank(type, name);
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	public class AssetBundleRequest : YieldInstruction
	{
		public Object asset;

		public bool isDone
		{
			get { return true; }
		}
	}
}
