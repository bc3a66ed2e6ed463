/*
 * A card button that, when held, loads the character detail popup prefab from Resources, puts it
 * under itself and gives it this button's card. The popup's open and close callbacks are replaced
 * with empty delegates. Setting canOpenShousai to false turns the hold into a no-op.
 */
using UnityEngine;

public class UIDictCard : xUIButton
{
    public CardManager card = null;

    //短押しも詳細
    public bool canOpenShousai = true;

    private GameObject DetailGameObject = null;
    private DLGCharDetail DetailScript = null;

	// Use this for initialization
	protected override void Awake()
	{
        base.Awake();
        doOnHeld += delegate(ChargedInfo ChargedInfo)
        {
            Debug.Log("doOnHeld");
            //何かしらの動作
            //詳細を開く
            OpenCardShousai();
        };
    }

    public void OpenCardShousai()
    {
        if (canOpenShousai == false)
            return;

        DetailGameObject = (GameObject)Instantiate(Resources.Load("gui/popup/DLGCharDetail"));
        if (DetailGameObject != null)
        {
            // Because the popup is a child of this button, it is destroyed along with the button.
            DetailGameObject.transform.parent = this.transform;                              //親を設定

            //詳細のスクリプトを取得
            DetailScript = DetailGameObject.GetComponent<DLGCharDetail>();
            if (DetailScript != null)
            {
                DetailScript.OnClose = delegate(int x)
                {
                    //closeは使わない
                };

                DetailScript.OnOpen = delegate()
                {
                    //openはさせない
                };
            }
            DetailScript.card = card;
        }
    }
}
