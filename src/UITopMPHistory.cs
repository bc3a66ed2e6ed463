/*
 * Shows a badge counting defense battles since the stored HISTORY_LAST_COUNT, plus one if the
 * inbox has grown past INBOX_LAST_COUNT. Tapping hides the badge.
 */
using UnityEngine;

public class UITopMPHistory : xUIButton
{
    //戦歴を示すSprite
    public exSprite nbg;
    public shadowText postN;

    void Start()
    {
        Init();
    }

    public void Init()
    {
        //戦歴の総数から最終表示カウントを引いたのを目安にすると良いだろう
        int cnt = DataManager.inst.mp_defend_win + DataManager.inst.mp_defend_loss;
        int lastStamp = PlayerPrefs.GetInt("HISTORY_LAST_COUNT", 0);
        // With 7 wins, 3 losses and a stored count of 8, the badge shows 2.
        int countNew = cnt - lastStamp;
        //総受信数
        int lastinbox = PlayerPrefs.GetInt("INBOX_LAST_COUNT", 0);

        // A newer inbox adds at most one to the count, however many items arrived.
        if (DataManager.inst.inboxlast > lastinbox)
        {
            countNew++;
        }

        SetNewMessageCount(countNew);
    }

    public override void OnTap(int index, Vector2 p)
    {
        // Only the badge is hidden; the stored counts are not changed here.
        base.OnTap(index, p);
        //とにかく消す
        SetNewMessageCount(0);
    }

    public void SetNewMessageCount(int nm)
    {
        //一度確認したら消すやつ
        if(nm > 999)
		{
            // Larger counts are shown as 999.
            nm = 999;
        }
        if (nm == 0)
        {
            nbg.gameObject.SetActive(false);
            postN.text = string.Empty;
        }
        else
        {
            nbg.gameObject.SetActive(true);
            postN.text = nm.ToString();
        }
    }
}
