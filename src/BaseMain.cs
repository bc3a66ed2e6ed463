/*
 * Base scene controller. Init records this instance in the static binst, builds the grid,
 * building, character and skill managers, then fits the GUI camera to the screen aspect and
 * publishes any extra half-width in the static MarginAdd, which the margin components read in
 * their Awake. OnDestroy tears down the building and character managers and clears binst, so it
 * relies on Init having run first. OpenDialog instantiates popup prefabs as children of this
 * object.
 */
using UnityEngine;

public class BaseMain : xUIBase
{
	public const int LAYER_GUI = 8;
	public const int LAYER_MAPOBJ = 9;
	public const int LAYER_GRIDOBJ = 10;
	public const int LAYER_TERRAIN = 11;
	public const int LAYER_CHAR = 12;
	public const int LAYER_GROUND = 13;
	public const int LAYER_BOTTOM = 15;
	public const int LAYER_UNITGRID = 16;
	public const int LAYER_UNITFLAG = 17;
	public const int LAYER_GUI3D = 19;
	
	/// <summary>
	/// Each mask is the single bit for its layer, for use in raycast and culling masks; for example
	/// MASK_GUI is 1 &lt;&lt; 8 = 256.
	/// </summary>
	public const int MASK_GUI = 1 << LAYER_GUI;
	public const int MASK_MAPOBJ = 1<<LAYER_MAPOBJ;
	public const int MASK_GRID = 1<<LAYER_GRIDOBJ;
	public const int MASK_TERRAIN = 1<<LAYER_TERRAIN;
	public const int MASK_GROUND = 1<<LAYER_GROUND;
	public const int MASK_BOTTOM = 1<<LAYER_BOTTOM;
	public const int MASK_UNITGRID = 1<<LAYER_UNITGRID;
	public const int MASK_UNITFLAG = 1<<LAYER_UNITFLAG;
	public const int MASK_GUI3D = 1<<LAYER_GUI3D;

	/// <summary>
	/// Static, so margin components can read it without a reference; it keeps its last value until
	/// adjustGUICam runs again.
	/// </summary>
	public static float MarginAdd = 0;
	
	public bool isGamePaused;
	public GameObject gui;
	public GridManager grid;
	public BuildingManager buildMan;
	public CharManager charMan;
	public SkillManager skillMan;
	// The battle camera, which RTSCam3 drives.
	public Camera cam3d { get { return RTSCam3.instance._camera; } }
	
	public GameObject stage_root;
	public StageObject stage_object;
	
	public static BaseMain binst;
	public float HalfYSize = 320;
	
	protected virtual void Init()
	{
		// Set before the managers are constructed, so anything reached during their construction
		// that reads BaseMain.binst sees this instance.
		binst = this;
		
		grid = new GridManager();
		
		buildMan = new BuildingManager();
		
		charMan = new CharManager();

		skillMan = new SkillManager();

		// some initialization specific to the device
		adjustGUICam();
	}
	
	protected virtual void Update()
	{
	}
	
	// adujust gui camera, so that it will fit to the UI
	private void adjustGUICam()
	{
		// default is 2:3, enforce this
		Rect r = new Rect(0, 0, (float)guicamera.pixelWidth, (float)guicamera.pixelHeight);
		// wid is width over height, and r2 compares it with 1.5. At 960x640 r2 is 1 and nothing
		// changes; at 1024x768 r2 is 1.125, so a size of 320 becomes 360 and the half-width stays
		// 480 units.
		float wid = r.width/r.height;
		
		// this means we need to increase the normal screen
		float r1 = 1.5f;
		float r2 = r1/wid;
		
		if( r2 >= 1 )
		{
			Debug.Log ("fd " + r2);
			guicamera.orthographicSize *= r2;
			MarginAdd = 0;
		}
		else
		{
			// wider screen than the default
			float swid = guicamera.orthographicSize*wid;
			MarginAdd = swid - 480;
			Debug.Log ("MarginAdd " + MarginAdd + " " + guicamera.pixelWidth + " " + guicamera.pixelHeight);
		}
		
		// Read after any scaling, so HalfYSize is the final half-height of the GUI view.
		HalfYSize = guicamera.orthographicSize;
	}

	protected virtual void OnDestroy()
	{
		buildMan.Destroy();
		
		charMan.Destroy();
		
		binst = null;
	}
	
	/// <summary>
	/// Returns null when the clone is not a GameObject or has no CommonPopup, so callers must check
	/// the result.
	/// </summary>
	public CommonPopup OpenDialog(string name, System.Action<int> onClose, System.Action onOpen = null)
	{
		GameObject go = null;
		CommonPopup cp = null;
		
		go = Instantiate(Resources.Load("gui/popup/" + name) ) as GameObject;
		if( go != null )
		{
			go.transform.parent = this.transform;
			cp = go.GetComponent<CommonPopup>();
			if( cp != null )
			{
				cp.localX = -2000f;
				cp.OnClose = onClose;
				cp.OnOpen = onOpen;
			}
		}
		
		return cp;
	}
	
	public virtual void OnScaleChanged(float cam_ht)
	{
	}
}
