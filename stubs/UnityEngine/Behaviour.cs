// Stand-in for UnityEngine.Behaviour: a component that can be switched on and off.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value) return;
				enabledFlag = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && go != null) EngineLoop.Sync(mb);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return enabledFlag && go != null && go.activeInHierarchy; }
		}
	}
}
