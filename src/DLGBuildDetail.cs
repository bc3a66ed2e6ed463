/*
 * Fills a building detail view from a buildDataObject at a given level: the name, the wrapped
 * description, up to five attribute rows, a type label and a 3D model preview. The model is shown
 * only once the open animation finishes, and it is hidden again as soon as closing starts. The
 * popup has no model when the resource for that id and level is not found.
 */
using UnityEngine;

public class DLGBuildDetail : CommonPopup 
{
	public  int		build_id;
	public	int		level = 1;
	public	shadowText V_name;
	public	shadowText V_desc;
	public	shadowText V_type;
	public  shadowText [] V_attname;
	public  shadowText [] V_attval;
	
	private GameObject model_3d;
	
	public void  SetData(buildDataObject bdat,int lvl)
	{
		build_id = bdat.build_id;
		level = lvl;
		V_name.SetText(bdat.name + " Lv."+lvl);
		V_desc.SetText(xUtil.ResolveTextSize(bdat.desc,18,3, true, true, false));
		
		if(bdat.att_show1 == 1){
			// Levels are 1-based, so the values for level n come from index n - 1 of each att_val
			// array.
			SetAttString(bdat.att_type1,0, bdat.att_val1[level-1]+"");	
		} else{
			SetAttString(0,0,"");	
		}

		if(bdat.att_show2 == 1){
			SetAttString(bdat.att_type2,1, bdat.att_val2[level-1]+"");	
		} else{
			SetAttString(0,1,"");	
		}

		if(bdat.att_show3 == 1){
			SetAttString(bdat.att_type3,2, bdat.att_val3[level-1]+"");	
		} else{
			SetAttString(0,2,"");	
		}

		if(bdat.att_show4 == 1){
			SetAttString(bdat.att_type4,3, bdat.att_val4[level-1]+"");	
		} else{
			SetAttString(0,3,"");	
		}

		if(bdat.att_show5 == 1){
			SetAttString(bdat.att_type5,4, bdat.att_val5[level-1]+"");	
		} else{
			SetAttString(0,4,"");	
		}

		// The sixth attribute row is always hidden, so V_attname and V_attval need at least six
		// entries.
		SetAttString(0,5,"");

		switch((SERVER_BUILD_TYPE) bdat.build_type){
		case SERVER_BUILD_TYPE.STANDARD:   V_type.SetText(LocalStrings.getText("STORAGE"));     break;
		case SERVER_BUILD_TYPE.DEFENSE:    V_type.SetText(LocalStrings.getText("DEFENSE_FACILITY"));  break;
		case SERVER_BUILD_TYPE.RESOURCE:   V_type.SetText(LocalStrings.getText("PRODUCTION")); break;
		case SERVER_BUILD_TYPE.SPECIAL:    V_type.SetText(LocalStrings.getText("SPECIAL"));       break;
		case SERVER_BUILD_TYPE.CATAPULT:   V_type.SetText(LocalStrings.getText("CATAPULT"));      break;                    
		}



		Transform parent 	= transform.Find("mod3d/model");

		// The resource path is built from the build id and level. If no resource exists, the
		// method returns here and model_3d stays null, which FinishPopup and Close both check.
		Object model_res = Resources.Load("prefabs/buildings/kuni/bld"+build_id+"/bld_"+build_id+"_"+level);
		if(model_res == null){
			return;
		}
		model_3d 	    = (GameObject)(Instantiate(model_res));
		model_3d.transform.parent = parent;
		// Layer 12 is set on the model and all of its children.
		xUtil.SetLayerDeep(model_3d.transform,12);
		ParticleRenderer [] prdr = model_3d.GetComponentsInChildren<ParticleRenderer>(true);
		foreach(ParticleRenderer p in prdr) p.enabled = false;
		ParticleSystem [] psys = model_3d.GetComponentsInChildren<ParticleSystem>(true);
		foreach(ParticleSystem p in psys) {p.Stop(); p.enableEmission = false;}
		// Build type 2 is placed lower and drawn smaller than the other types.
		model_3d.transform.localPosition = bdat.build_type == 2? new Vector3(40,-75,0): new Vector3(40,-65,0);
		model_3d.transform.localScale	 = bdat.build_type == 2? Vector3.one * 0.5f : Vector3.one * 0.65f;
		model_3d.transform.localEulerAngles = new Vector3(0,270,0);

		// the 3d model becomes visible once the popup is displayed
		model_3d.SetActive(false);
	}
	
	public override void FinishPopup()
	{
		base.FinishPopup();
		if(model_3d!= null){
			model_3d.SetActive(true);
		}
	}

	public override void Close(string x)
	{
		base.Close(x);
		// The model is hidden as soon as closing starts, before the close tween runs.
		if(model_3d!= null){
			model_3d.SetActive(false);
		}
	}
	
	private void SetAttString(int attid, int ix, string val)
	{
		// An attribute type of 0 hides both parts of the row, even when the matching att_show flag
		// is 1.
		if(attid != 0){
			V_attname[ix].SetText(GetAttTypeString(attid)+"："); 
			V_attval[ix].SetText(val);
		} else {
			V_attname[ix].gameObject.SetActive(false); 
			V_attval[ix].gameObject.SetActive(false);
		}
	}
	
	private string GetAttTypeString(int t)
	{
		buildAttrTypeObject d = DataMaster.instance.kuniData.GetBuildAttrType(t);
		if(d != null){
			return d.name;
		}
		return "undef"; 
	}
}
