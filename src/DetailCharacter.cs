/*
 * Animates a character model for a detail view. Start maps the Animation component's states onto
 * the fixed ANIM_ID slots in enumeration order, hides the attack child objects and moves every
 * renderer to layer 12. Update then plays idle, walk or attack at random every few seconds, and
 * OnDestroy removes the clips.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetailCharacter : MonoBehaviour {

    public const int ANIM_ID_IDLE = 0;
    public const int ANIM_ID_WALK = 1;
    public const int ANIM_ID_ATTACK = 2;
    public const int ANIM_ID_DEAD = 3;
    public const int ANIM_ID_DEFEND = 4;
    public const int ANIM_ID_RUN = 5;
    public const int ANIM_ID_VICTORY = 6;
    public const int ANIM_ID_DOWN = 7;
    public const int ANIM_ID_MAX = 8;

    protected string[] anim_name;

    private AnimationState[] anims;

    private Animation _animation;

    public int curAnimPlaying;

    public float animPlayTime;

    private float animSwitchTime;

    private float dt;

    private void OnDestroy()
    {
        DoManualAnimationCleanup();
    }
    /// <summary>
    /// Stops playback, then removes each clip name once, walking the names backwards and skipping
    /// repeats; any removal error is ignored.
    /// </summary>
    private void DoManualAnimationCleanup()
    {
        _animation.Stop();
        List<string> list = new List<string>();
        for (int i = anim_name.Length - 1; i >= 0; i--)
        {
            //check if the list contains animation
            if (!list.Contains(anim_name[i]))
            {
                list.Add(anim_name[i]);
                try
                {
                    _animation.RemoveClip(anim_name[i]);
                }
                catch (System.Exception)
                {
                }
            }
        }
    }

    void Start()
    {
		// Slots follow the order in which the Animation component enumerates its states, so the
		// clips must be set up in ANIM_ID order. At least eight are needed because slot 7 is
		// configured, and a ninth would overrun the arrays.
		anims		= new AnimationState[ANIM_ID_MAX];
		anim_name 	= new string[ANIM_ID_MAX];
		
		int		i	= 0;
		_animation = GetComponent<Animation>();
		foreach (AnimationState am in _animation) {
			anims[i]		= am;
			anim_name[i]	= anims[i].name;

			i++;
        }
		anims[ANIM_ID_IDLE].wrapMode	= WrapMode.Loop;
		anims[ANIM_ID_WALK].wrapMode	= WrapMode.Loop;
		anims[ANIM_ID_ATTACK].wrapMode	= WrapMode.Once;
		anims[ANIM_ID_DEAD].wrapMode	= WrapMode.ClampForever;
		anims[ANIM_ID_DOWN].wrapMode	= WrapMode.ClampForever;
		
		PlayAnim( ANIM_ID_IDLE );
        
		// hide attack gmaeobjects
		Transform	tf	= transform.Find( "ammo" );
		if( tf != null )
			tf.gameObject.SetActive( false );
	    tf	= transform.Find( "burst" );
		if( tf != null )
			tf.gameObject.SetActive( false );
		tf	= transform.Find( "explosive" );
		if( tf != null )
			tf.gameObject.SetActive( false );
		tf	= transform.Find( "melee" );
		if( tf != null )
			tf.gameObject.SetActive( false );

		//change the default layer to uilayer
		gameObject.layer = 12;
		Renderer[] allRenderers = GetComponentsInChildren<Renderer>(true);
		foreach (Renderer render in allRenderers)
		{
			render.gameObject.layer = 12;
		}
    }
	
	/// <summary>
	/// ptype 0 plays at once, 1 cross-fades over fade seconds, and 2 queues the clip after the
	/// current one. Any other ptype plays nothing but still records anim and resets animPlayTime.
	/// </summary>
	protected void PlayAnim( int anim, int ptype = 0, float fade = 0 ) {
		switch( ptype ) {
		case 0:
			_animation.Play(anim_name[anim]);
			break;
		case 1:
			_animation.CrossFade( anim_name[anim], fade );
			break;
		case 2:
			_animation.PlayQueued( anim_name[anim] );
			break;
		}
		
		curAnimPlaying	= anim;
		animPlayTime	= 0;
	}
		
	void Update () {
		dt	= Time.deltaTime;
		
		animSwitchTime	-= dt;
		// animSwitchTime starts at 0, so the first Update already picks an animation.
		if( animSwitchTime < 0 ) {
			// idle, move, attack
			int		n = Random.Range(0, 20);
			// n is 0..19, so walk and attack each get 3 of 20 chances and idle gets the other 14.
			switch( n ) {
			default:
				// idle
				PlayAnim( ANIM_ID_IDLE, 1, 0 );
				break;
			case 3: case 8: case 11:
				// move
				PlayAnim( ANIM_ID_WALK, 1, 0 );
				break;
			case 5: case 12: case 15:
				// attack
				PlayAnim( ANIM_ID_ATTACK, 1, 0 );
				// Queues idle to follow the one-shot attack.
				PlayAnim( ANIM_ID_IDLE, 2, 0 );
				break;
			}				
			// The integer range excludes 5, so the next switch comes after 2, 3 or 4 seconds.
			animSwitchTime	= Random.Range( 2, 5 );
		}
	}
}
