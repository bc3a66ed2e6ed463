/*
 * Drives one slot of the home grid that hosts a KuniHomeBuild. SetBuilding clears the slot's
 * children, parents the building object here and picks a mode from the user data: under
 * construction it shows either a countdown gauge or a completion marker and may flag a builder to
 * be sent; otherwise it may track produced stock or wait for guild data to show the engun icon.
 * Update turns these icons to face the RTSCam4 camera, sizes them by camera height, bobs them, and
 * refreshes stock once a second. All times are measured as Time.time minus
 * DataMaster.instance.userData.time.
 */
using UnityEngine;
using System.Collections.Generic;

public class KuniGridBlock : MonoBehaviour
{
	public KuniHomeBuild build;
	public int slot;
	
	// filter
	public bool bDefense = true;
	public bool bResource = true;
	public bool bNormal = true;
	public bool bSpecial = true;
	
	/// <summary>
	/// Packs the four filter flags into bits: normal 1, resource 2, defense 4, special 8. All four
	/// set gives 15; only bDefense and bSpecial gives 12.
	/// </summary>
	public int showFilter
	{
		get {
			int flag = 0;
			if( bDefense ) flag |= 4;
			if( bResource ) flag |= 2;
			if( bNormal ) flag |= 1;
			if( bSpecial ) flag |= 8;
			return flag;
		}
	}
	
	public bool isKansei;
	
	public bool sendBuilder;
	public bool builderArrived;
	
	public xUITimerGauge timer;
	
	// stock
	public bool isStock;
	public float stock_amt;
	public float stock_max;
	public float stock_prod;
	public float stock_elapsed;
	/// <summary>
	/// Stock must exceed this amount before Update creates the collect icon.
	/// </summary>
	private int STOCK_GET_MIN = 5;

	// engun icon
	private bool checkForEngun;
	
	public bool isShowOnly;
	
	private GameObject kanseigo;
	private GameObject collectgo;
	public bool collectOn;
	private GameObject guildIcon;
	public bool isDefenseTower;
	private GameObject resource_go;
	
	/// <summary>
	/// Returns false only when the slot holds a building with data whose build_id, level and state
	/// all match ubd; any missing piece counts as new.
	/// </summary>
	public bool IsNewBuild(userBuildData ubd)
	{
		if( build == null || ubd == null || build.data == null ) return true;
		
		if( build.data.build_id == ubd.build_id &&
			build.userDat.level == ubd.level &&
			build.userDat.state == ubd.state )
		{
			return false;
		}
		return true;
	}
	
	public void ClearBuilding()
	{
		// Destroy is deferred to the end of the frame, so these children still exist for the rest
		// of this frame.
		foreach( Transform trans in this.transform )
		{
			GameObject.Destroy( trans.gameObject );
		}
		
		build = null;
		
		isStock = false;
		timer = null;
		
		kanseigo = null;
		collectgo = null;
		guildIcon = null;
	}

	
	/// <summary>
	/// Adds the dirt prefab for the given scene number as a child, offset by -0.0001 on local Z,
	/// turned 180 degrees about Y and scaled to 0.02.
	/// </summary>
	public void AddDirt(int scene)
	{
		GameObject ogo = Instantiate( Resources.Load("prefabs/buildings/griddirt" + scene) ) as GameObject;
		ogo.transform.parent = this.transform;
		ogo.transform.localPosition = new Vector3(0,0,-0.0001f);
		ogo.transform.localEulerAngles = new Vector3(0,180f,0);
		ogo.transform.localScale = Vector3.one*0.02f;
	}
	
	public void SetBuilding(KuniHomeBuild kb)
	{
		// The mode flags are reset first, so a previous building's construction or stock state is
		// not carried over.
		isKansei = false;
		isStock = false;
		collectOn = false;
		sendBuilder = false;
		builderArrived = false;
		
		ClearBuilding();
		
		// ClearBuilding ran before this reparenting, so kb.go is not among the children it
		// destroyed.
		kb.go.transform.position = this.transform.position;
		kb.go.transform.localScale = new Vector3(5f,5f,5f);
		kb.go.transform.parent = this.transform;
		
		if( kb.userDat.state == 1 )
		{
			GameObject go = Instantiate( Resources.Load("prefabs/util/build_construct") ) as GameObject;
			go.transform.position = this.transform.position;
			go.transform.parent = this.transform;
			go.transform.localScale = new Vector3(0.018f, 0.018f, 0.018f);
			go.transform.localPosition = new Vector3(-0.2338666f, 0.3034207f, -0.04767751f);

			if( !isShowOnly )
			{
				// remain ends up as seconds already built, not seconds left. With buildtime 600,
				// secondsToFinish 400 and 100 s since the sync time, the first line gives 300 left
				// and the second gives 600 - 300 = 300 built.
				int remain = kb.userDat.secondsToFinish - (int)(Time.time - DataMaster.instance.userData.time);
				remain = kb.userDat.buildtime - remain;
				
				// True when no seconds are left, so the completion marker is shown instead of a
				// gauge.
				if( kb.userDat.buildtime - remain <= 0 )
				{
					kanseigo = Instantiate(Resources.Load("prefabs/util/build_kansei")) as GameObject;
					kanseigo.transform.parent = this.transform;
					kanseigo.transform.localPosition = new Vector3(0,0,-0.8f);
					kanseigo.transform.localEulerAngles = new Vector3(-70f, 0, 0);		
					kanseigo.transform.localScale = new Vector3(0.003f,0.003f,0.003f);
					isKansei = true;
				}
				else
				{
					GameObject remgauge = Instantiate( Resources.Load("prefabs/util/build_remain") ) as GameObject;
					remgauge.transform.parent = this.transform;
					remgauge.transform.localPosition = new Vector3(0,0,-0.9f);
					// The gauge is then pulled 500 units toward the camera along its view
					// direction.
					remgauge.transform.position -= RTSCam4.instance._camera.transform.forward * 500f;
					remgauge.transform.localEulerAngles = new Vector3(-70f, 0, 0);		
					remgauge.transform.localScale = new Vector3(0.01f,0.01f,0.01f);
					
					timer = remgauge.GetComponent<xUITimerGauge>();
					timer.Init((float)kb.userDat.buildtime);
					timer.secRatio = 1;
					
					// Interval is 5 once more than 360 seconds are built; otherwise it is built
					// seconds over 180, so 300 built gives about 1.67.
					if( remain > 360 )
					{
						timer.interval = 5f;
					}
					else 
					{
						timer.interval = (float)remain/180f;
					}
					
					timer.InitValue((float)remain);
					
					// Runs when the gauge ends: it swaps the gauge for the completion marker and
					// releases the builder.
					timer.doOnTimerEnd += () => {
						kanseigo = Instantiate(Resources.Load("prefabs/util/build_kansei")) as GameObject;
						kanseigo.transform.parent = this.transform;
						kanseigo.transform.localPosition = new Vector3(0,0,-0.8f);
						kanseigo.transform.localEulerAngles = new Vector3(-70f, 0, 0);		
						kanseigo.transform.localScale = new Vector3(0.003f,0.003f,0.003f);
						isKansei = true;
						
						GameObject.Destroy( remgauge );
						
						FinishBuilder();
						
						return;
					};
					
					// A builder is flagged only when more than 5 seconds are left and the build
					// type is not 2. builderArrived also marks that over 10 seconds are already
					// built, and AddBuilder passes it on as quickArrive.
					if( kb.userDat.buildtime - remain > 5 )
					{
						if( kb.data.build_type != 2 ) {
							sendBuilder = true;
						}
						if( remain > 10 )
						{
							builderArrived = true;
						}
					}
				}
			}
		}
		else
		{
			// set stock
			if( kb.data.build_type == 1 )
			{
				// Production per second is the hourly value for the current level, so level must
				// be at least 1 and inside att_val1 and att_val2. An hourly 720 gives 0.2 per
				// second, so 100 elapsed seconds give 20.
				isStock = true;
				stock_elapsed = kb.userDat.resourceElapsed + (Time.time - DataMaster.instance.userData.time);
				stock_prod = kb.data.att_val1[kb.userDat.level-1]/3600f; // per sec
				stock_max = kb.data.att_val2[kb.userDat.level-1];
				
				// Not clamped here; Update clamps it to stock_max on its next stock refresh.
				stock_amt = stock_elapsed * stock_prod;
			}
			else if( kb.data.build_id == 45 ) // engun
			{
				// The icon itself is created later, once Update sees guild send data.
				checkForEngun = true;
			}
		}
		
		// Stored before SetResourceObjects, which reads build.
		build = kb;
		
		SetResourceObjects();
	}

	public void SetResourceObjects()
	{
		// DestroyImmediate removes the old model at once, so it is gone before its replacement is
		// created in the same frame.
		if( resource_go != null ) { DestroyImmediate( resource_go ); resource_go = null; }
		
		// mining camp
		if( build.data.build_id == 35 )
		{
			// The fill percent picks one of eight models. Up to 1% gives none, 1.5% gives level 1,
			// 50% gives 1 + 3 = 4, and from 87.85% it gives 8, the cap.
			float percent = (float)DataManager.inst.lumber/DataManager.inst.max_lumber_storage*100;
			int index = 0;
			if( percent > 1 ) index = 1 + (int)(percent/12.55f);
			if( index > 8 ) index = 8;
			
			if( index > 0 )
			{
				resource_go = Instantiate(Resources.Load("prefabs/buildings/kuni/bld35/ore_lv"+index) ) as GameObject;
				resource_go.transform.parent = this.transform;
				resource_go.transform.localPosition = Vector3.zero;
				resource_go.transform.localScale = Vector3.one*0.01f;
			}
		}
		// gold mine
		else if( build.data.build_id == 34 )
		{
			float percent = (float)DataManager.inst.coins/DataManager.inst.max_coin_storage*100;
			int index = 0;
			if( percent > 1 ) index = 1 + (int)(percent/12.55f);
			if( index > 8 ) index = 8;
			
			if( index > 0 )
			{
				resource_go = Instantiate(Resources.Load("prefabs/buildings/kuni/bld34/coins_lv"+index) ) as GameObject;
				resource_go.transform.parent = this.transform;

				// From showLevel 8 up, the coins move 0.35 along local -Z.
				if( build.userDat.showLevel >= 8 ) 
				{
					resource_go.transform.localPosition = -Vector3.forward*0.35f;
				}
				else resource_go.transform.localPosition = Vector3.zero;
				
				resource_go.transform.localScale = Vector3.one*0.01f;
			}
		}
		
	}
	
	/// <summary>
	/// Ends the active builder's work; later calls do nothing until AddBuilder creates a new
	/// controller.
	/// </summary>
	public void FinishBuilder()
	{
		if( bcontrol != null )
		{
			bcontrol.EndWork();
			bcontrol = null;
		}
	}
	
	BuilderController bcontrol;
	
	/// <summary>
	/// Spawns the builder as a sibling of this block, so ClearBuilding does not destroy it, and
	/// centres it on this block's position.
	/// </summary>
	public void AddBuilder(int builder_index)
	{
		sendBuilder = false;
		
		GameObject go = Instantiate( Resources.Load("prefabs/villagers/builder") ) as GameObject;
		go.transform.parent = this.transform.parent;
		bcontrol = go.AddComponent<BuilderController>();
		bcontrol.center = this.transform.position;
		
		// get builder base position
		UIScreenHome home = MenuMain.inst.curScreen as UIScreenHome;
		if( home != null )
		{
			// Builder index 0 or 1 uses buildings of type 30, higher indexes type 40. The home
			// position is 300 units along +X from the first match. If the current screen is not
			// UIScreenHome or nothing matches, home_pos and quickArrive are left unset.
			List<KuniHomeBuild> buildList = home.GetBuildingsByType( builder_index <= 1 ? 30 : 40 );
			if( buildList.Count > 0 )
			{
				// by some amt from the first builder base
				bcontrol.home_pos = buildList[0].go.transform.position + Vector3.right * 300;
				
				bcontrol.quickArrive = builderArrived;
			}
		}
	}
	
	public void SetEngunIcon()
	{
		// Update calls this only when sendChars has at least one entry.
		guildSendCharDataObject cdo = DataMaster.instance.userData.guildData.sendChars[0];
		
		guildIcon = Instantiate(Resources.Load("prefabs/util/build_engun")) as GameObject;
		
		// The texture goes on a copy of the shared material, so other objects using that material
		// keep theirs.
		Material m = new Material(guildIcon.GetComponent<Renderer>().sharedMaterial);
		// char_id is zero-padded to seven digits, so 123 becomes 0000123.
		m.mainTexture = DownloadManager.LoadTexture( "images/monster/icon/ico_" + DataMaster.instance.userData.guildData.sendChars[0].char_id.ToString("D7"), 1, false );
		guildIcon.GetComponent<Renderer>().material = m;
		
		guildIcon.transform.parent = this.transform;
		guildIcon.transform.localPosition = new Vector3(0,0,-0.8f);
		guildIcon.transform.localEulerAngles = new Vector3(-70f, 0, 0);
		guildIcon.transform.localScale = new Vector3(0.003f,0.003f,0.003f);
		
		// Cleared so the icon is built once per SetBuilding.
		checkForEngun = false;
	}
	

	public void Refresh()
	{
		// Same built-seconds calculation as in SetBuilding; build must already be set.
		int remain = build.userDat.secondsToFinish - (int)(Time.time - DataMaster.instance.userData.time);
		remain = build.userDat.buildtime - remain;

		if( timer != null )
		{
			timer.InitValue((float)remain);	
			if( remain > 360 )
			{
				timer.interval = 5f;
			}
			else 
			{
				timer.interval = (float)remain/180f;
			}
		}
		
		SetResourceObjects();
	}
	
	// Update is called once per frame
	float elap;
	void Update()
	{
		float dt = Time.deltaTime;
		// elap keeps counting even for show-only blocks. It drives a one-cycle-per-second sine bob
		// of 0.03 around z = -0.8.
		elap += dt;
		
		// Show-only blocks get no icon updates, stock refresh or engun icon.
		if( isShowOnly ) return;
		
		float zoff = -0.8f;
		// theScale is 0 at a cam_height of 7000 or below and 1 at 27000 or above, so 17000 gives
		// 0.5. It is the blend value passed to TweenFunc.linear for icon and gauge sizes.
		float theScale = Mathf.Clamp(((float)RTSCam4.instance.cam_height-7000f)/20000f, 0, 1);
		float texjScale = TweenFunc.linear(0.005f,0.009f,theScale);
		float gaugeSc = TweenFunc.linear(0.009f, 0.03f, theScale);
		
		if( timer != null )
		{
			// Copying the camera rotation keeps the icon facing the view.
			timer.transform.rotation = RTSCam4.instance._camera.transform.rotation;
			timer.transform.localScale = Vector3.one*gaugeSc;
		}
		
		if( kanseigo != null )
		{
			kanseigo.transform.rotation = RTSCam4.instance._camera.transform.rotation;
			kanseigo.transform.localScale = Vector3.one*texjScale;
			kanseigo.transform.localPosition = new Vector3(0, 0, Mathf.Sin(elap*2*Mathf.PI)*0.03f + zoff);
		}
		
		if( guildIcon != null )
		{
			guildIcon.transform.rotation = RTSCam4.instance._camera.transform.rotation;
			guildIcon.transform.localScale = Vector3.one*texjScale;
			guildIcon.transform.localPosition = new Vector3(0, 0, Mathf.Sin(elap*2*Mathf.PI)*0.03f + zoff);
		}
		
		if( collectgo != null )
		{
			collectgo.transform.rotation = RTSCam4.instance._camera.transform.rotation;
			collectgo.transform.localScale = Vector3.one*texjScale;
		}
	
		if( isStock )
		{
			// Stock is recomputed from the sync time at most once a second rather than accumulated
			// per frame.
			stockUpdDelay -= dt;
			if( stockUpdDelay <= 0 )
			{
				stockUpdDelay = 1f;
				
				stock_elapsed = build.userDat.resourceElapsed + (Time.time - DataMaster.instance.userData.time);
				stock_amt = stock_elapsed * stock_prod;
				
				if( stock_amt > stock_max ) stock_amt = stock_max;
				
				// collectOn stays true until SetBuilding resets it, so the icon is created only
				// once.
				if( stock_amt > STOCK_GET_MIN && !collectOn )
				{
					collectOn = true;
					
					// The collect prefab is chosen by att_val3[0] + 1.
					int level = (int)(build.data.att_val3[0]+1);
					
					collectgo = Instantiate(Resources.Load("prefabs/util/build_collect"+level) ) as GameObject;
					collectgo.transform.parent = this.transform;
					collectgo.transform.localPosition = new Vector3(0,0,zoff);
					
					xUITouchable tou = collectgo.GetComponent<xUITouchable>();
					if( tou != null )
					{
						// Tapping the collect icon selects this block on the home screen.
						tou.doOnTap += (a)=>{
							UIScreenHome ui = MenuMain.inst.curScreen as UIScreenHome;
							ui.SelectBlock( gameObject );
						};
					}
				}
			}
			
			if( collectOn )
			{
				collectgo.transform.localPosition = new Vector3(0, 0, Mathf.Sin(elap*2*Mathf.PI)*0.03f + zoff);
			}
		}
		
		if( checkForEngun &&
			DataMaster.instance.userData.guildData != null && 
			DataMaster.instance.userData.guildData.sendChars != null &&
			DataMaster.instance.userData.guildData.sendChars.Count > 0 )
		{
			SetEngunIcon();
		}
	}
	
	/// <summary>
	/// Counts down only while isStock is set; starting at 1 delays the first refresh by up to a
	/// second.
	/// </summary>
	float stockUpdDelay = 1f;
	
	/// <summary>
	/// Only deactivates the icons. Update keeps turning and moving them, and nothing here
	/// reactivates them.
	/// </summary>
	public void HideButtons()
	{
		if( collectgo != null ) collectgo.SetActive(false);
		if( guildIcon != null ) guildIcon.SetActive(false);
		if( kanseigo != null ) kanseigo.SetActive(false);
		if( timer != null ) timer.gameObject.SetActive(false);
	}
}
