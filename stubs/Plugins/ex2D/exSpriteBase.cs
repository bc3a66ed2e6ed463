// Stand-in for the ex2D sprite plug-in's shared sprite base: colour and size kept headless.
using UnityEngine;

namespace ex2D.Detail
{
	public class exSpriteBase : MonoBehaviour
	{
		public Color color = Color.white;
		public float width;
		public float height;

		// Nothing is drawn: the values set above are the sprite's whole state.
		public void Commit()
		{
		}
	}
}
