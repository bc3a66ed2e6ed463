/*
 * Bundles a userBuildData, a buildDataObject and a GameObject, each null until assigned.
 */
using System.Timers;
using UnityEngine;



public class KuniHomeBuild {

	public userBuildData userDat=null; 

	public buildDataObject data = null;
	
	public GameObject go = null;
	

}
