/*
 * Base behaviour for placeable map objects: Init gathers the animation clips and the child
 * gridblock objects, snaps the object via GridManager, and from the blocks derives a center and an
 * XZ bounding box. Selection plays the first clip and shows the blocks, while deselection rewinds
 * the clip, hides them and asks BuildingManager to refresh pathfinding. Subclasses override the
 * empty virtual hooks.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapObject : MonoBehaviour {
	const int ANIM_SELECTED=0;
 	public int uniqueID=-1;
	public int objID;
	public float HP;
	protected float mHP;	//실제 오브젝트에서 이를 참조하는 경우 HP가 아니라 이를 참조해야 한다. [primitive type]

    /// <summary>
    /// Writing hp stores the value and calls SetHp, which subclasses override to react; the public
    /// HP field is separate.
    /// </summary>
    public float hp {
		get {
			return mHP;
		}
		set {
			{
				mHP = value;
				SetHp();
			}
		}
	}

	public CHAR_SIDE side;
	public OBJECT_STATE state;

	//animation
 	private int numAnimations; 
    private int current_animation=-1;

    private string[] animationNames;
	private AnimationState[] anims;


	//build grids
	public int nGrids;
	public List<GameObject> grids; 

	public List<GameObject> floor; // for STRUCTURE : object level grid
	protected GameObject grab; //for STRUCTURE
	public Vector3 center;
	public Vector3 origPos;

	protected Transform _tf;
 
      
	public virtual void Init()
	{
		objID = DataMaster.instance.GetObjectID();
		_tf = transform;
		
		int i= 0;
		if(GetComponent<Animation>() != null)
		{
		  	numAnimations = GetComponent<Animation>().GetClipCount();
            animationNames = new string[numAnimations];

            anims = new AnimationState[numAnimations];
            // Clips are stored in the order the Animation component enumerates them, so index 0
            // (ANIM_SELECTED) is whichever comes first.
            foreach (AnimationState state in GetComponent<Animation>())
            {
                anims[i] = state;
            	animationNames[i]= anims[i].name;
          		i++;
            }
		}
 		/* Get grid information */
        int nChild = transform.childCount;
        grids = new List<GameObject>();
		i=0;
 		for (; i < nChild; ++i)
		{
	       Transform t = transform.GetChild(i);
	        // Only direct children named exactly gridblock count as footprint blocks.
	        if (t.gameObject.name == "gridblock" )
	        {
	            grids.Add(t.gameObject);
	        }
		}


		ToggleGrids(false);

		GridManager.instance.SnapToGrid(this);


		nGrids =0;
		center = Vector3.zero;

		// Sentinels so the first block sets each bound; each block widens the box by 25 either
		// side of its position in X and Z.
		g_maxx =  -999999;
		g_minx =  999999;
		g_maxz = -999999;
		g_minz = 999999;
		foreach (GameObject obj in grids) 
		{
			center.x += obj.transform.position.x;
			center.y += obj.transform.position.y;
			center.z += obj.transform.position.z;
			nGrids++;
			if(obj.transform.position.x-25 < g_minx) g_minx = obj.transform.position.x-25;
			if(obj.transform.position.x+25 > g_maxx) g_maxx = obj.transform.position.x+25;
			if(obj.transform.position.z-25 < g_minz) g_minz = obj.transform.position.z-25;
			if(obj.transform.position.z+25 > g_maxz) g_maxz = obj.transform.position.z+25;
		}
		center.x /= nGrids;
		center.y /= nGrids;
		center.z /= nGrids;
		origPos = _tf.position;

	}

	/// <summary>
	/// Tests the one box around all blocks, so a point in a gap of an L-shaped layout still counts
	/// as inside.
	/// </summary>
	public bool pointInGrids(float x, float z) { 
		return x >= g_minx && x <= g_maxx && z>= g_minz && z<= g_maxz; 
	}
     //internal vars
        /*grid internal vars*/
		float g_maxx;
		float g_minx;
		float g_maxz;
		float g_minz;
		//end of internal vars
	
	public virtual void Proc()
	{
 	
	}
	public virtual Vector3 GetClosestAttackPoint ( Vector3 mypos )
	{
		return center;
	}


	public virtual void OnSelected()
	{
		if(ANIM_SELECTED < numAnimations )
		{
			current_animation = ANIM_SELECTED;
			if(GetComponent<Animation>() != null)
			{
				GetComponent<Animation>().Play( animationNames[ANIM_SELECTED] );
			}
			
		}
		ToggleGrids(true);
	}
	public virtual void OnDeselected()
	{
		if(GetComponent<Animation>() != null && current_animation >= 0)
		{
			// Rewinding to time 0 and sampling before Stop puts the pose back to the first frame
			// instead of leaving it mid-clip.
			anims[current_animation].time = 0;
			GetComponent<Animation>().Sample();
			GetComponent<Animation>().Stop();
		}
		ToggleGrids(false);
		BuildingManager.instance.UpdatePathfinder();
	}
	public void ToggleGrids(bool active) {
		foreach (GameObject cube in grids) 
		{
			cube.SetActive(active);
		}
	}

	public void ToggleGrab(bool show)
	{
		if(grab != null)
			grab.SetActive(show);
	}


	public virtual void TakeDamage(float dmg)
	{
	}

 	public virtual void Repair ( float rep )
	{
	}


	protected virtual void SetHp(){} //it should be overriden for use.

}
