/*
 * Fills a download descriptor from a decoded key/value dictionary, passed in directly or taken
 * from a response's data through Process. Scalar fields change only when their key is present, so
 * absent keys keep earlier values. The parts list is rebuilt on every call, and each entry is
 * parsed by its own ProcessObject.
 */
using System.Collections.Generic;

public class downloadItemObject : DataObject
{
	public int download_id;
	public string name;
	public string path;
	public string saveto;
	public int type;
	public int filesize;
	public int version;
	/// <summary>
	/// Stays 1 unless the dictionary carries a platform key.
	/// </summary>
	public int platform = 1;
	
	public List<downloadPartObject> parts;
	
	override public void ProcessObject(object obj){

		Dictionary< string, object > d = (Dictionary< string, object>)obj;

		if(d.ContainsKey("download_id")){
			download_id = ToInt (d["download_id"]);
		}

		if(d.ContainsKey("name")){
			name = ToString(d["name"]);
		}

		if(d.ContainsKey("path")){
			path = ToString(d["path"]);
		}

		if(d.ContainsKey("saveto")){
			saveto = ToString(d["saveto"]);
		}

		if(d.ContainsKey("type")){
			type = ToInt (d["type"]);
		}
		
		if(d.ContainsKey("filesize")){
			filesize = ToInt (d["filesize"]);
		}

		if(d.ContainsKey("version")){
			version= ToInt (d["version"]);
		}

		if(d.ContainsKey("platform")){
			platform= ToInt (d["platform"]);
		}
		
		// Cleared first so a reused object never keeps parts from an earlier response. With no
		// parts key it stays null; a parts key holding a non-list or an empty list gives an empty
		// list.
		parts = null;
		if(d.ContainsKey("parts")){
			parts= new List<downloadPartObject>();
			List<object> arr = d["parts"] as List<object>;

			if(arr is List<object> && arr.Count > 0){
			    for(int i=0;i < arr.Count;i++ ){
				   
					downloadPartObject po = new downloadPartObject();
					po.ProcessObject(arr[i]);
					parts.Add(po);
				}
			}
		}
	}

	override public void Process(DataResponse response){
		ProcessObject(response.data);
	}
}
