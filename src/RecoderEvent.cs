/*
 * Holds plain data records for recorded battle events: catapult shots, skill uses and tech moves,
 * each stamped with startTime. RecoderXtraChar holds an added character's identity and side, its
 * per-slice position, look and animation arrays with slice counters, and its replay and game
 * character objects.
 */
using UnityEngine;

public class RecoderEventCatapult
{
	public float startTime;
	public Vector3 t;
	public float s;
}

public class RecoderEventSkill
{
    public float startTime;
    public int skillID;
	
	public int char_id;
	public int grade, level, elem;
	public CHAR_SIDE side;
    	
	public Vector3 dropp;
	
	public Vector3 mtarg;
}

public class RecoderEventTech
{
    public int tech_type;
    public float startTime;
    public float effect_rot;
	public float moveStrikeDist;
    
	public Vector3 GoToPosition;
	
    public Vector3 midpoint;
	
	public CHAR_SIDE side;
}

public class RecoderXtraChar
{
	public int char_id;
	public int level;
	public CHAR_SIDE side;
	public ReplayChar replayChar;
	
	public int start_slice, totalSlices, sliceCount;
	public float[][] charP, charLook;
	public int[] charAnim;
	public float charDie;
	
	public GameCharacter gc;
}
