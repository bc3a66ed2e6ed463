/*
 * Friend menu screen: Awake sets the screen name and fills the three labels in Local_tm with
 * localized friend request, search and list text, so Local_tm needs at least three entries; Init,
 * Proc and OnDestroy only call UIScreen.
 */
using UnityEngine;

public class UIScreenFriend : UIScreen {
    public TextMesh[] Local_tm;
    
    /// <summary>
    /// ローカライズテキスト取得
    /// ローカライズテキストを画面タイトルにする場合のみ必要です。
    /// </summary>
    public override string GetTitleName()
    {
        return LocalStrings.getText("FRIEND");
    }
    
    
    void Awake() {
		name = LocalStrings.getText("FRIEND");
        Local_tm[0].text = LocalStrings.getText("FRIEND_REQUEST");
        Local_tm[1].text = LocalStrings.getText("FRIEND_SEARCH");
        Local_tm[2].text = LocalStrings.getText("FRIENDS_LIST");
    }
    public override void Init() {
        base.Init();
    }
    public override void Proc() {
        base.Proc();
    }
    
    protected override void OnDestroy() {
        base.OnDestroy();
        
    }
    
}
