// Stand-in for UnityEngine.Shader: a named shader; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> known = new Dictionary<string, Shader>();

		internal Shader()
		{
		}

		// Every name is found: one shader object a name.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!known.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				known[name] = s;
			}
			return s;
		}
	}
}
