/*
 * Plays the level-up result of a card enhancement. Init rebuilds the card from main's selected
 * unique ID, shows its stats at the starting level, loads its picture, element and race textures,
 * lays out the rarity stars, and sets the exp gauge to the first level's segment. Proc then fills
 * the gauge one level at a time. Each finished segment raises showLevel, fills the right-hand stat
 * column, flashes the picture, restarts the arrow effect and sets up the next segment, until
 * showLevel passes endLevel and OnFuseComplete fires. Skip jumps ahead to the last level, and
 * Finish leaves for the monster screen.
 */
using UnityEngine;

public class UIScreenEnhanceResult : UIScreen {
    /// <summary>
    /// Card rebuilt in Init from the selected unique ID; its level becomes endLevel and its exp is
    /// the target the gauge fills toward.
    /// </summary>
    CardManager card;
    
    /// <summary>
    /// Left column: stats at startLevel, set once in Init.
    /// </summary>
    shadowText V_hp;
    shadowText V_attack;
    shadowText V_defense;
    shadowText V_level;
    
	/// <summary>
	/// Parent of the arrow effect; hidden in Init and shown at the first level-up.
	/// </summary>
	public GameObject arrows_base;
	/// <summary>
	/// The four arrays are lit together by index in Proc, up to arrow_fl_1.Length, so each needs at
	/// least that many entries.
	/// </summary>
	public exSprite[] arrow_fl_1;
	public exSprite[] arrow_fl_2;
	public exSprite[] arrow_fl_3;
	public exSprite[] arrow_fl_4;
    
    /// <summary>
    /// Right column: stats for the level just reached, blank until the first level-up.
    /// </summary>
    shadowText V_hp2;
    shadowText V_attack2;
    shadowText V_defense2;
    shadowText V_level2;
    
    shadowText DV_getexp;
    
    exSprite charBigImage;
    exSprite charBigImageFlash;
    
	/// <summary>
	/// Tint of charBigImageFlash; only its alpha changes, and it starts at 0 so the overlay is
	/// invisible.
	/// </summary>
	Color flashCol;
    
    exSprite element_icon;
    exSprite race_icon;
    exSprite card_border;
    
    GameObject bgimage;
    
    public exSprite[] rarity_stars;
    
    xUIGauge gauge_expnext;
    
    /// <summary>
    /// Current gauge segment: totalExpBar is the exp width of the level being drawn, and nowExpBar
    /// is the starting fill of the first segment.
    /// </summary>
    int totalExpBar = 0;
    int nowExpBar = 0;
    int addExpBar = 0;
    
    /// <summary>
    /// startLevel is the level before, endLevel the card's level now, and showLevel the level whose
    /// segment is drawn; it goes one past endLevel to end the animation.
    /// </summary>
    int startLevel = 0;
    int showLevel = 0;
    int endLevel = 0;
    
    /// <summary>
    /// Tween state for one segment: elap counts seconds since it began, filling from showExp to
    /// showUntilExp over showDuration seconds.
    /// </summary>
    float elap = 0f;
    float showExp = 0f;
    float showUntilExp = 0f;
	float showDuration = 0f;
    
    /// <summary>
    /// Set once every segment is drawn; after that Proc runs only the arrow and flash effects.
    /// </summary>
    bool isDoneLevel = false;
    
    /// <summary>
    /// OnFuseComplete fires once when the gauge animation ends; OnFuseExit fires from Finish after
    /// the next screen is requested.
    /// </summary>
    public System.Action OnFuseComplete;
    public System.Action OnFuseExit;
    
    /// <summary>
    /// Arrow state: arrow_tick is the next index to light, and arrow_time is the seconds since the
    /// last step.
    /// </summary>
    bool animateArrows = false;
	float soundTick = 0;
	int arrow_tick = 0;
	float arrow_time = 0;
	float dt = 0;
	
	/// <summary>
	/// Seconds left in the current flash; set to 0.25 on each level-up.
	/// </summary>
	float flashColTime = 0;
	
    /// <summary>
    /// Once the fade-in ends, removes a root-level object named dumpOnFade if one exists.
    /// </summary>
    public override void OnFadeInComplete() {
        base.OnFadeInComplete();
        
        var tmp = GameObject.Find("/dumpOnFade");
        if(tmp) {
            GameObject.DestroyImmediate(tmp);
        }
    }
    public override string GetTitleName() {
        return LocalStrings.getText("REINFORCED_SYNTHETIC");
    }
    public override void Init() {
        base.Init();
        
        name = LocalStrings.getText("REINFORCED_SYNTHETIC");
        
        // All setup below runs only when menuT is set, and it uses the labels and sprites bound in
        // StartChild, so those must be bound first.
        if(menuT != null) {
            card = new CardManager();
            card.InitWithUniqueID(main.selectedEnhanceCharUniqueID);
            
            startLevel = main.selectedEnhanceCharLevel;
            showLevel = startLevel;
            endLevel = card.level;
            
            // HP is scaled by ucount(level)/12, while attack and defense are shown unscaled; stat
            // arrays are indexed by level-1, so level 1 reads entry 0.
            float level_multi = card.data.ucount(startLevel) / 12.0f;
            
            V_level.SetText(startLevel.ToString());
            V_hp.SetText(((int)(card.data.hp[startLevel - 1] * level_multi)).ToString());
            V_attack.SetText(card.data.attack[startLevel - 1].ToString());
            V_defense.SetText(card.data.defense[startLevel - 1].ToString());
            
            V_level2.SetText(string.Empty);
            V_hp2.SetText(string.Empty);
            V_attack2.SetText(string.Empty);
            V_defense2.SetText(string.Empty);
            
            isDoneLevel = false;
            
            //Assign proper texture
            var material = new Material(charBigImage.gameObject.GetComponent<Renderer>().sharedMaterial);
            // Each renderer gets its own copy of its shared material, so the texture swap does not
            // change other objects that use that material; the id is zero-padded to seven digits,
            // e.g. 42 gives pic_0000042.
            material.mainTexture = DownloadManager.LoadTexture("images/monster/detail/" + "pic_" + card.id.ToString("D7"));
            charBigImage.gameObject.GetComponent<Renderer>().material = material;
			
			flashCol = new Color(1f,1f,1f,0f);
			
            // The flash overlay uses the same picture, tinted white with alpha 0 until a level-up.
            var material2 = new Material(charBigImageFlash.gameObject.GetComponent<Renderer>().sharedMaterial);
            material2.mainTexture = DownloadManager.LoadTexture("images/monster/detail/" + "pic_" + card.id.ToString("D7"));
            charBigImageFlash.gameObject.GetComponent<Renderer>().material = material2;
			charBigImageFlash.color = flashCol;
			charBigImageFlash.Commit();
            
            int elementID = card.data.element;
            // The element row supplies element_id for the background, icon and border textures
            // below.
            var elementObj = DataMaster.instance.systemData.GetElementDataByID(elementID);
            
            var material_bg = new Material(bgimage.GetComponent<Renderer>().sharedMaterial);
            material_bg.mainTexture = DownloadManager.LoadTexture("images/elembg/" + "element_bg_" + elementObj.element_id);
            bgimage.GetComponent<Renderer>().material = material_bg;
            
            var material_ele = new Material(element_icon.GetComponent<Renderer>().sharedMaterial);
            material_ele.mainTexture = DownloadManager.LoadTexture("images/element/" + "elem_" + elementObj.element_id);
            element_icon.GetComponent<Renderer>().material = material_ele;
            
            var material_race = new Material(race_icon.GetComponent<Renderer>().sharedMaterial);
            material_race.mainTexture = DownloadManager.LoadTexture("images/race/" + "race_" + card.data.race);
            race_icon.GetComponent<Renderer>().material = material_race;
            
            var material_border = new Material(card_border.GetComponent<Renderer>().sharedMaterial);
            material_border.mainTexture = DownloadManager.LoadTexture("images/elembg/" + "element_bd_" + elementObj.element_id);
            card_border.GetComponent<Renderer>().material = material_border;
            
            // stars
            var rarityData = DataMaster.instance.systemData.GetRarityObjectByID(card.data.rarity);
			int rarity = 1;
			// If rdesc is not a number, TryParse leaves rarity at 0, so no star is placed and
			// every star is hidden.
			int.TryParse(rarityData.rdesc, out rarity);
            float x = 0;
            
            // Centres the stars, 50 units apart, around x=0 using integer division: 4 stars start
            // at -75 (-75, -25, 25, 75), 3 start at -50 (-50, 0, 50), and 1 stays at 0.
            if ( rarity > 1 )
            {
                if ( ( rarity % 2 ) == 0 )
                    x = -( rarity / 2 * 50 ) + 25f;
                else
                    x = -( ( rarity -1 ) / 2 * 50 );
            }
            
			for(int i=0;i<rarity;++i)
			{
				rarity_stars[i].transform.localPosition = new Vector3(x + i * 50, 0, -75);
			}
			for(int i=rarity;i<rarity_stars.Length;++i)
			{
				rarity_stars[i].gameObject.SetActive(false);
			}
			
			arrows_base.SetActive(false);
            
            // The code treats nextlevel[L-1] as the total exp where level L begins and
            // nextlevel[L] as where it ends, so the bar shows exp within the level. Example: level
            // 3 with nextlevel[2]=300 and nextlevel[3]=500, exp 350 before and 600 after, gives
            // nowExpBar 50, totalExpBar 200, and showUntilExp 300, which is clamped to 200 below.
            // At level 1 or below, raw exp is used with no offset.
            if(startLevel <= 1) {
                nowExpBar = main.selectedEnhanceCharExp;
                totalExpBar = card.data.nextlevel[startLevel];
                showUntilExp = card.exp;
            }
            else {
                nowExpBar = main.selectedEnhanceCharExp - card.data.nextlevel[startLevel-1];
                totalExpBar = card.data.nextlevel[startLevel] - card.data.nextlevel[startLevel-1];
                showUntilExp = card.exp - card.data.nextlevel[startLevel-1];
            }
            
            // もし上がった経験値がnextlevel[m-1] ~ nextlevel[m]の間の場合、mを上げた結果として最後に表示する
			if(showUntilExp > totalExpBar)
				showUntilExp = totalExpBar;
			Debug.Log("nowExpBar " + nowExpBar + " " + totalExpBar + " " + showUntilExp);
            
            // The gauge starts at the earlier fill with its own animation off, because Proc drives
            // it through SetValue.
            gauge_expnext.SetMaxValue(totalExpBar);
            gauge_expnext.InitValue(nowExpBar);
            gauge_expnext.AnimateBar = false;
            
            // Shows the new exp as a percentage of the old, e.g. 600 after 350 gives 171; when the
            // old exp is 0, the label is cleared instead of dividing.
            if(main.selectedEnhanceCharExp > 0) {
                var percentage = (int)((float)card.exp/(float)main.selectedEnhanceCharExp*100.0f);
                string showexp = string.Format(LocalStrings.getText("GOT_EXP_UP"), percentage);
                DV_getexp.SetText(showexp);
            } 
            else {
                DV_getexp.SetText(string.Empty);
            }
            
            showExp = (int)nowExpBar;
            
            // A non-positive width becomes 1 so the ratio below can be taken.
            if(totalExpBar <= 0)
                totalExpBar = 1;
			// The first segment lasts the unfilled share of the bar in seconds, clamped to 0.1–1;
			// a bar at 50 of 200 takes 0.75 s.
			showDuration = (1f - ((float)nowExpBar / (float)totalExpBar));
			if(showDuration <= 0.1f)
				showDuration = 0.1f;
			if(showDuration > 1.0f)
				showDuration = 1.0f;
            
            Debug.Log("showDuration " + showDuration + " " + showExp);
        }
    }
    /// <summary>
    /// Runs for each child of the screen and binds labels, gauge and card sprites by child name;
    /// base_pic must have the five named children looked up below.
    /// </summary>
    protected override void StartChild(Transform child)
    {
        base.StartChild(child);
        
        if(child.name == "V_hp"){
            V_hp = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_attack"){
            V_attack = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_defense"){
            V_defense = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_level"){
            V_level = child.GetComponent<shadowText>();
        }
        
        else if(child.name == "V_hp2"){
            V_hp2 = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_attack2"){
            V_attack2 = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_defense2"){
            V_defense2 = child.GetComponent<shadowText>();
        }
        else if(child.name == "V_level2"){
            V_level2 = child.GetComponent<shadowText>();
        }
        
        else if(child.name == "DV_getexp"){
            DV_getexp = child.GetComponent<shadowText>();
        }else if(child.name == "gauge_expnext"){
            gauge_expnext = child.GetComponent<xUIGauge>();
        }

        else if(child.name == "base_pic"){
            bgimage = child.gameObject;
            charBigImage = child.Find("charBigImage").GetComponent<exSprite>();
            charBigImageFlash = child.Find("charBigImageFlash").GetComponent<exSprite>();
            
            element_icon = child.Find("element_icon").GetComponent<exSprite>();
            race_icon = child.Find("race_icon").GetComponent<exSprite>();
            card_border = child.Find("card_border").GetComponent<exSprite>();
        }
    }
    
    public override void Proc() {
		// Runs every frame; the arrow and flash effects keep running after the gauge is done.
		dt = Time.deltaTime;
        elap += dt;
        
        if(animateArrows){
			// Every 0.1 s, lights the next arrow in all four sets; one tick after the last is lit,
			// all are hidden and the cycle restarts at index 0.
			arrow_time += dt;
			if(arrow_time > .1f){
				arrow_time = 0;
				if(arrow_tick < arrow_fl_1.Length){
					arrow_fl_1[arrow_tick].gameObject.SetActive(true);
					arrow_fl_2[arrow_tick].gameObject.SetActive(true);
					arrow_fl_3[arrow_tick].gameObject.SetActive(true);
					arrow_fl_4[arrow_tick].gameObject.SetActive(true);
				}
				++arrow_tick;
				if(arrow_tick > arrow_fl_1.Length){
					arrow_tick = 0;
					for(int i=0;i<arrow_fl_1.Length;++i){
						arrow_fl_1[i].gameObject.SetActive(false);
						arrow_fl_2[i].gameObject.SetActive(false);
						arrow_fl_3[i].gameObject.SetActive(false);
						arrow_fl_4[i].gameObject.SetActive(false);
					}
				}
			}
		}
		
		// pctF rises from 0 to 1 as flashColTime counts down from 0.25, and sin(pi*eased) makes
		// alpha rise to 1 and fall back; the last frame forces alpha to 0 so no tint is left.
		if(flashColTime > 0){
			float pctF = Mathf.Clamp01(0.25f - flashColTime) / 0.25f;
			flashCol.a = Mathf.Sin(Mathf.PI * TweenFunc.easeOutCirc(0f, 1f, pctF));
			charBigImageFlash.color = flashCol;
			charBigImageFlash.Commit();
			flashColTime -= dt;
			if(flashColTime <= 0){
				flashCol.a = 0;
				charBigImageFlash.color = flashCol;
				charBigImageFlash.Commit();
			}
		}
		
        if(isDoneLevel)
            return;
        
        var done = false;
        
        // pct reaching 1 ends the current segment.
        var pct = Mathf.Clamp01(elap / showDuration);
        if(pct >= 1f) {
            pct = 1f;
            done = true;
        }
        
        var val = TweenFunc.linear(showExp, showUntilExp, pct);
        gauge_expnext.SetValue(val);
        
        // While the gauge moves, the fill sound is requested at most once every 0.05 s.
        soundTick -= Time.deltaTime;
        if(soundTick < 0){
			csound.SeReq(17);
			soundTick = .05f;
		}
        
        // There is one segment per level from startLevel through endLevel, so start 3 and end 5
        // draws three; the step past endLevel ends the animation without touching the right
        // column.
        if(done) {
            showLevel++;
            if(showLevel > endLevel) {
                isDoneLevel = true;
                if(OnFuseComplete != null)
                    OnFuseComplete();
            }
            else {
				// New level reached: flash, level-up sound, right-column stats for showLevel, and
				// the arrow cycle restarted with every arrow hidden.
				flashColTime = .25f;
				csound.SeReq(73);
                var level_multi = card.data.ucount(showLevel) / 12.0f;
                V_level2.SetText(showLevel.ToString());
                V_hp2.SetText(((int)(card.data.hp[showLevel - 1] * level_multi)).ToString());
                V_attack2.SetText(card.data.attack[showLevel - 1].ToString());
                V_defense2.SetText(card.data.defense[showLevel - 1].ToString());
				
				animateArrows = true;
				arrows_base.SetActive(true);
				arrow_tick = 0;
				arrow_time = 0;
				for(int i=0;i<arrow_fl_1.Length;++i){
					arrow_fl_1[i].gameObject.SetActive(false);
					arrow_fl_2[i].gameObject.SetActive(false);
					arrow_fl_3[i].gameObject.SetActive(false);
					arrow_fl_4[i].gameObject.SetActive(false);
				}
                
                //経験値UP
                
                showExp = 0;
                // With showExp at 0, the next segment fills from empty toward the card's exp
                // within the new level; if nextlevel has no entry at showLevel, there is no next
                // threshold and the animation ends here.
                if(showLevel < card.data.nextlevel.Length) {
                    totalExpBar = card.data.nextlevel[showLevel] - card.data.nextlevel[showLevel-1];
                    gauge_expnext.SetMaxValue(totalExpBar);
                    
                    showUntilExp = card.exp - card.data.nextlevel[showLevel-1];
                    
                    // もし上がった経験値がnextlevel[m-1] ~ nextlevel[m]の間の場合、mを上げた結果として最後に表示する
                    if(showUntilExp > totalExpBar)
                        showUntilExp = totalExpBar;
                }
                else {
                    isDoneLevel = true;
                    if(OnFuseComplete != null)
                        OnFuseComplete();
                }
                gauge_expnext.SetValue(0f);
            }
            
            // A level of zero width falls back to the target exp as its width.
            if(totalExpBar <= 0)
                totalExpBar = (int)showUntilExp;
            
            // The next duration is the filled share of the bar, clamped to 0.1–1 s; e.g. 120 of
            // 200 gives 0.6 s.
            showDuration = showUntilExp / totalExpBar;
            
			if(showDuration <= 0.1)
				showDuration = 0.1f;
			if(showDuration > 1.0f)
				showDuration = 1.0f;

			// After Skip, elap starts at the full duration, so each remaining segment finishes on
			// its next frame.
			elap = (isSkipped ? showDuration : 0);
        }
    }
    /// <summary>
    /// Returns to the monster screen in enhance selection mode, then fires OnFuseExit.
    /// </summary>
    public void Finish(string b) {
        main.selCharMode = SELECT_CHAR_MODE.ENHANCE;
        main.LoadScreen("ScreenMonster");
        if(OnFuseExit != null)
            OnFuseExit();
    }
    
    /// <summary>
    /// Moves showLevel up to endLevel-1 and finishes the current segment on the next frame, so the
    /// next step reaches endLevel and shows its stats before ending; later calls do nothing.
    /// </summary>
    public void Skip() {
        if(!isSkipped) {
            if(showLevel < endLevel-1)
                showLevel = endLevel-1;
            elap = showDuration;
            isSkipped = true;
        }
    }
    
    /// <summary>
    /// Set by Skip and read in Proc, so later segments end at once.
    /// </summary>
    bool isSkipped = false;
}
