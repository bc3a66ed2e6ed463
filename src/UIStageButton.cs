/*
 * A stage button whose look is set once in Awake from state. LOCKED hides the renderer, INVISIBLE
 * deactivates the object, and any other state hides the "locked" child.
 */
using UnityEngine;

public class UIStageButton : xUIButton
{
    public int area_id;
    public int stage_id;

    public STAGE_STAGE state;
	private GameObject locked;

	protected override void Awake()
	{
		base.Awake();
		// Needs a child named "locked"; Awake reads its GameObject without a null check.
		locked = transform.Find("locked").gameObject;

		if( state == STAGE_STAGE.LOCKED )
		{	// ロック状態で表示
			gameObject.GetComponent<Renderer>().enabled = false;
		}
		else if( state == STAGE_STAGE.INVISIBLE )
		{	// 非表示
			gameObject.SetActive(false);
		}
		else
		{	// ステージクリア済み
			locked.SetActive(false);
		}
	}

    public override void OnTap(int index, Vector2 p)
    {
        base.OnTap(index, p);

		if( state <= STAGE_STAGE.LOCKED )
		{	
			UIScreenMap curScreen = (UIScreenMap)MenuMain.inst.curScreen;
		}
	}
}
