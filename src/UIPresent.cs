/*
 * Shows a badge with the number of presents received after the stored PRESENT_LAST_STAMP.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPresent : xUIButton
{
    //新規プレゼントを何かリクエストしたら通知する場所
    public exSprite nbg;
    public shadowText postN;

    public void Init()
    {
        List<userPresentData> allPresents = DataMaster.instance.userData.presents;
        int lastStamp = PlayerPrefs.GetInt("PRESENT_LAST_STAMP", 0);
        int countNew = 0;
        // Counting assumes the newest presents come first and stops at the first one not newer
        // than lastStamp.
        for (int i = 0; i < allPresents.Count;i++ )
        {
            if (allPresents[i].sentstamp >lastStamp)
            {
                countNew++;
            }
            else {
                break;
            }
        }
        SetNewMessageCount(countNew);
    }

    public void SetNewMessageCount(int nm)
    {
        if (nm == 0)
        {
            nbg.gameObject.SetActive(false);
            // Unlike some badges, zero also clears the text.
            postN.text = string.Empty;
        }
        else
        {
            nbg.gameObject.SetActive(true);
            postN.text = nm.ToString();
        }
    }
}
