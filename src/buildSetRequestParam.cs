/*
 * Adds member_build_id, build_id, move_slot and crystalUse as strings after memberRequestParam's
 * parameters; set all four fields before calling SetParams.
 */
using UnityEngine;

public class buildSetRequestParam : memberRequestParam
{
		public int member_build_id;
		public int move_slot;
		public int build_id;
		public int crystalUse;

		public buildSetRequestParam()
		{
		}

		public override void SetParams ()
		{
				base.SetParams ();
				param.Add("member_build_id", member_build_id.ToString ());
				param.Add ("build_id", build_id.ToString ());
				param.Add ("move_slot", move_slot.ToString ());
				param.Add ("crystalUse", crystalUse.ToString ());
		}
}
