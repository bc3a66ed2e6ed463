/*
 * Plays the end-of-battle sequence as a step machine that Update drives each frame. The screen
 * dims, then a victory or defeat banner animates according to HomeMain.home.result, then the
 * screen brightens again. Finally the object destroys itself and sets the home state to "RESULT".
 * NextStep resets elapsed, so each phase times from zero.
 */
using UnityEngine;

public class BattleEnd : MonoBehaviour
{
	public GameObject victory, defeat;
	public exSprite[] victory_l, defeat_l;
	public GameObject victory_effect, defeat_effect;
	
	Vector3 defeatOrig, defeatFrom;
	
	public exSprite fade;
	float fadeOut1;
	Color fadeCol;
	
	int step;
	bool done;
	float elapsed;
	float dt;
	
	// Use this for initialization
	void Start ()
	{		
		victory_effect.SetActive(false);
		defeat_effect.SetActive(false);
		
		victory.SetActive(false);
		defeat.SetActive(false);
		
		defeatOrig = defeat.transform.position;
		// The defeat banner starts 1000 units above its placed position, and DefeatShow drops it
		// back down.
		defeatFrom = defeatOrig + Vector3.up * 1000f;
		
		fadeCol = new Color(1f, 1f, 1f, 0f);
		fade.color = fadeCol;
		fade.Commit();
		
		step = 0;
		elapsed = 0;
	}
	
	void fadeScreen(float starta, float enda, float _time)
	{
		// The progress value is clamped so alpha holds at enda once _time passes. For example,
		// elapsed 0.25 with _time 0.5 gives a = 0.5.
		float a = elapsed/_time;
		
		if(a > 1f) a = 1f;
		
		fadeCol.a = TweenFunc.easeOutCirc(starta, enda, a);
		fade.color = fadeCol;
		fade.Commit();
	}
	
	void NextStep()
	{
		step ++;
		elapsed = 0;
		
		switch(step)
		{
		case 1:
			if(HomeMain.home.result == GAME_RESULT.WIN)
			{
				victory.SetActive(true);
                victory.transform.localScale = Vector3.one * 5f;
			}
			else
			{
				defeat.SetActive(true);
				defeat.transform.position = defeatFrom;
			}
			break;
			
		case 2:
			break;
			
		case 3:
			if(!done)
			{
				// Setting done first keeps the Destroy and the state change to a single run.
				done = true;
			
				Destroy(gameObject);
				
				HomeMain.home.SetGameState("RESULT");
			}
			break;
		}
	}
	
	void Update()
	{
		dt = Time.deltaTime;
		
		switch(step)
		{
		case 0:
			fadeScreen(0f, 0.7f, 0.5f);
			
			if(elapsed > 0.5f) NextStep();
			break;
			
		case 1:
			if(HomeMain.home.result == GAME_RESULT.WIN) VictoryShow();
			else DefeatShow();
			
			// The banner animation takes 0.5 s, so the rest of the 5 s holds the final pose.
			if(elapsed > 5f) NextStep();
			break;
			
		case 2:
			fadeScreen(0.7f, 0f, 0.5f);
			
			if(elapsed > 0.5f) NextStep();
			break;
		}
		
		// Time is added after the switch, so on the frame where NextStep resets elapsed it starts
		// at this frame's dt rather than zero.
		elapsed += dt;
	}
	
	void VictoryShow()
	{
		float a = elapsed/0.5f;
		if(a > 1f) a = 1f;
		
		victory.transform.localScale = Vector3.one * TweenFunc.easeInCubic(5f, 1f, a);
		
		// The effect starts once, when the scale reaches 1 at 0.5 s.
		if(a == 1f && !effectPlayed)
		{
			effectPlayed = true;
			victory_effect.SetActive(true);
		}
	}
	
	void DefeatShow()
	{
		float a = elapsed/0.5f;
		if(a > 1f) a = 1f;
		
		defeat.transform.position = Vector3.Lerp(defeatFrom, defeatOrig, TweenFunc.easeInCubic(0f, 1f, a));
		
		// The defeat effect starts at 0.2 s, before the drop finishes at 0.5 s.
		if(elapsed > 0.2f && !effectPlayed)
		{
			effectPlayed = true;
			defeat_effect.SetActive(true);
		}
	}
	
	bool effectPlayed;
}
