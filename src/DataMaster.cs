/*
 * Keeps, as a singleton, the data objects that server replies are processed into, and hands out
 * increasing integer ids. Init builds the instance once, and Destroy clears it so that a later
 * Init builds a fresh one.
 */
using UnityEngine;
using System.Collections.Generic;


public class DataMaster
{
    public static DataMaster instance = null;

	public List<DataObject> dataObjects = null;

	public userDataObject userData = null;
	public charDataObject charData = null;
	public systemDataObject systemData = null;
	public skillDataObject skillData = null;
	public gachaDataObject gachaData = null;
	public kyoukaDataObject kyoukaData = null;
	public shinkaDataObject shinkaData = null;
	public helpDataObject helpData = null;
	public guideDataObject guideData = null;
	public defenseDataObject defenseData = null;
	public kuniDataObject kuniData = null;
	public multipDataObject multipData = null;
	public warGameDataObject warData = null;
	public downloadDataObject downloadData = null;
	public allDataObject allDataReciever = null;
    public warDetailDataObject warDetail = null;

	private int idCounter = 1;

	/// <summary>
	/// Later calls do nothing until Destroy sets instance back to null.
	/// </summary>
	public static void Init()
    {
        if (instance == null)
        {
            instance = new DataMaster();
            instance.init();
        }
    }

	/// <summary>
	/// Eight objects are registered in dataObjects and initialized in the order added. The receiver
	/// is created but not registered, and the gacha, kyouka, shinka, multip, war, download and
	/// warDetail fields stay null here.
	/// </summary>
	void init()
	{
		allDataReciever = new allDataObject();

		userData = new userDataObject();
		charData = new charDataObject();
		systemData = new systemDataObject();
		skillData = new skillDataObject();
		kuniData = new kuniDataObject();
        helpData = new helpDataObject();
        guideData = new guideDataObject();
		defenseData = new defenseDataObject();

		dataObjects = new List<DataObject>();
		dataObjects.Add(systemData);
		dataObjects.Add(userData);
		dataObjects.Add(charData);
		dataObjects.Add(skillData);
		dataObjects.Add(kuniData);
		dataObjects.Add(helpData);
        dataObjects.Add(guideData);
		dataObjects.Add(defenseData);
        foreach (DataObject v in dataObjects)
        {
            v.Init();
        }
		
    }


	/// <summary>
	/// Returns 1, then 2, then 3 and so on; the counter restarts only with a new instance.
	/// </summary>
	public int GetObjectID()
	{
		int ret =  idCounter;
		idCounter++;
		return ret;
	}

	public static void Destroy()
	{
		instance = null;
	}

	
}
