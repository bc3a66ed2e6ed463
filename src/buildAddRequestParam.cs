/*
 * Adds build_id, slot and crystalUse as strings after the parameters memberRequestParam
 * contributes; set the fields before SetParams.
 */
using UnityEngine;

public class buildAddRequestParam : memberRequestParam
{
		public int build_id;
		public int slot;
		public int crystalUse;

		public buildAddRequestParam ()
		{
		}

		public override void SetParams ()
		{
				base.SetParams ();
				param.Add ("build_id", build_id.ToString ());
				param.Add ("slot", slot.ToString ());
				param.Add ("crystalUse", crystalUse.ToString ());
		}
}
