/*
 * Loads, spawns and tracks the characters of two sides, keeping attackers and enemies in separate
 * lists that per-frame processing, targeting and commands all read. Init must run first: it sets
 * the static instance, decides from the scene ID and that scene's baked objects whether mesh
 * baking is on, and creates the lists and the prefab cache. PrepareChar or PrepareCharByName must
 * put a prefab into the cache before SpawnAttacker can instantiate it, because spawning returns
 * null for prefabs that are not cached. After spawning, AddBakedCharachters combines the listed
 * characters' renderers and shadows into shared meshes, and AddExtraBakedCharachters adds later
 * characters to those meshes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DigitalOpus.MB.Core;

public class CharManager 
{
    /// <summary>
    /// Shared list returned by GetTargets and GetAllies in scene 4, so callers get an empty list
    /// there instead of null.
    /// </summary>
    public List<GameCharacter> Empty;
    public List<GameCharacter> Attackers;
    public List<GameCharacter> Enemies;

    /// <summary>
    /// Scene objects copied in Init only when baking is on; the "models" child of AttackerBaked
    /// supplies baked model prefabs, and its "CombinedMesh-MeshBaker" child holds the combined
    /// meshes.
    /// </summary>
    GameObject AttackerBaked;
	GameObject ShadowBaked;

	Transform attackerModels;

	MB3_MultiMeshBaker meshBaker;
	MB3_MeshBaker shadowBaker;

    public leaderSkillObject leaderSkill;

    /// <summary>
    /// Maps a prefab name, including any "_e" suffix, to its prefab GameObject; the Prepare methods
    /// fill it and SpawnAttacker reads it.
    /// </summary>
    private Hashtable CharResource;
    private bool enableBaking = true;

	public static CharManager instance = null;

    public void Init()
    {

		instance = this;

        leaderSkill = null;

        // Baking is on only in scene 1 or scene 4, and only when that scene's controller has its
        // baked object set; in any other case the baker fields are not assigned here and the baked
        // code paths are skipped.
        enableBaking = ( GameCurrentData.SceneID == 1 && HomeMain.home.abaked != null ) || ( GameCurrentData.SceneID == 4 && ReplayMain.replay.abaked != null );

        if (enableBaking) {
            if (GameCurrentData.SceneID == 1) {
				AttackerBaked = HomeMain.home.abaked;
				ShadowBaked = HomeMain.home.shadowbaked;
                    
                meshBaker = HomeMain.home.ABaker;

				shadowBaker = HomeMain.home.SHDBaker;
            }
			else if (GameCurrentData.SceneID == 4)
            {
				AttackerBaked = ReplayMain.replay.abaked;
				ShadowBaked = ReplayMain.replay.shadowbaked;
                    
				meshBaker = ReplayMain.replay.ABaker;
				shadowBaker = ReplayMain.replay.SHDBaker;
            }
        
        	// Baked model prefabs are looked up under this child, so it has to exist whenever
        	// baking is on.
        	attackerModels = AttackerBaked.transform.Find("models");
        }

        Attackers = new List<GameCharacter> ();
        Enemies = new List<GameCharacter> ();

        Empty = new List<GameCharacter> ();

        CharResource = new Hashtable();
    }    

    /// <summary>
    /// Resolves the card's prefab name and appends "_e" for a non-attacker side unless defense is
    /// set. It then returns the cached prefab, or loads one: first from the baked models child when
    /// baking is on, then from Resources under "prefabs/char/". For example, an enemy whose prefab
    /// is "knight", with defense false, is looked up as "knight_e". A name that is not found
    /// returns null and is not cached, so the next call tries the load again.
    /// </summary>
    public GameObject PrepareChar(int charIndex, CHAR_SIDE side, bool defense = false)
    {
        GameObject charres = null;

        string prefab = DataMaster.instance.charData.GetCharPrefabByIndex(charIndex);

        string ext = ((side == CHAR_SIDE.ATTACKER || defense) ? "" : "_e");
        prefab += ext;        
        
        if (!CharResource.ContainsKey(prefab))   {

           if (enableBaking) {
            
                Transform tempXform = attackerModels.Find(prefab);
                if ( tempXform != null )
                {
                    charres = tempXform.gameObject;
                }	
            }

            if ( charres == null ) {
				charres = Resources.Load("prefabs/char/" + prefab) as GameObject;
			}

			if( charres != null )
			{
				// The position is set on the object that was found, not on a copy, so for a baked
				// model this moves the scene child itself.
				charres.transform.localPosition = new Vector3(0.0f,9999.0f,0.0f);
            	CharResource.Add(prefab, charres);
			}
        }
        else
        {
            charres = CharResource[prefab] as GameObject;
        }

        return charres;

    }

    /// <summary>
    /// Same lookup and caching as PrepareChar, but takes the prefab name directly instead of
    /// resolving it from a card index.
    /// </summary>
    public GameObject PrepareCharByName(string pfbname, CHAR_SIDE side, bool defense = false)
    {
        GameObject charres = null;
        string prefab = pfbname;

        string ext = ((side == CHAR_SIDE.ATTACKER || defense) ? "" : "_e");
        prefab += ext;        
        
        if (!CharResource.ContainsKey(prefab))   {


           if (enableBaking) {
                Transform tempXform = attackerModels.Find(prefab);
                if ( tempXform != null )
                {
                    charres = tempXform.gameObject;
                }	
            }

            if ( charres == null ) {
				charres = Resources.Load("prefabs/char/" + prefab) as GameObject;
			}
            
			if( charres != null )
			{
                charres.transform.localPosition = new Vector3(0.0f,9999.0f,0.0f);

    		    CharResource.Add(prefab, charres);   
			}

        }      
        else
        {
            charres = CharResource[prefab] as GameObject;
        }

        return charres;

    }

    /// <summary>
    /// Resolves the card data for the index and delegates to the card overload.
    /// </summary>
    public GameCharacter SpawnAttacker(int charIndex, CHAR_SIDE side, Vector3 p, Transform parent = null, CHAR_THINK think = CHAR_THINK.CHARGE, int level = 1, float move_delay = 0, bool defense = false)
    {
        charCardDataObject card = DataMaster.instance.charData.GetCardDataByIndex(charIndex);
        return SpawnAttacker(card, side, p, parent, think, level, move_delay, defense);
    }

	/// <summary>
	/// Instantiates a prepared prefab and attaches a character component chosen by think and by the
	/// model type. It then places the character, registers it in its side's list and returns it. It
	/// returns null when the prefab was not prepared beforehand.
	/// </summary>
	public GameCharacter SpawnAttacker(charCardDataObject card, CHAR_SIDE side, Vector3 p, Transform parent = null, CHAR_THINK think = 0, int level = 1, float move_delay = 0, bool defense = false)
    {
        string prefab = card.prefab;

        string ext = ((side == CHAR_SIDE.ATTACKER || defense) ? "" : "_e");
        prefab += ext;

        if( !CharResource.ContainsKey(prefab) )
            return null;

        GameObject tempobj = (GameObject)GameObject.Instantiate( (GameObject)CharResource[prefab] );
        tempobj.SetActive(true);

        if( tempobj == null )
            return null;

        GameCharacter newChar = null;
        
        // Resource-gathering characters get WorkerCharacter; other characters get SpriteCharacter
        // when the prefab carries an exSpriteAnimation, and RiggedCharacter otherwise.
        if (think == CHAR_THINK.RESOURCE) {
            newChar = tempobj.AddComponent<WorkerCharacter>();
        }
        else {
        
        	if (tempobj.GetComponent<exSpriteAnimation>() != null)
            {
                newChar = tempobj.AddComponent<SpriteCharacter>();
        	}
            else
            {
                newChar = tempobj.AddComponent<RiggedCharacter>();
            }
        }

        // level is passed one lower, so the default level 1 arrives as 0.
        newChar.Init(card, level-1, side, think);

        // The height comes from the character after Init, so p.y is ignored.
        tempobj.transform.position = new Vector3(p.x, newChar.charYPos, p.z);

        newChar.mv_delay = move_delay;
        
        // Without baking, each character gets its own shadow here; with baking, shadows are
        // created and combined later in AddBakedCharachters.
        if(!enableBaking)
			newChar.AddShadow();
        
        // A side other than ATTACKER or ENEMY is added to neither list and keeps its default
        // facing.
        if (side == CHAR_SIDE.ATTACKER)
        {
            Attackers.Add(newChar);
            // Attackers face a point 100 units toward positive x, and enemies one 100 units toward
            // negative x, so the two sides start out facing opposite directions.
            newChar.FacePostion(new Vector3( p.x + 100.0f, 0.0f, p.z ),true);
        }
        else if (side == CHAR_SIDE.ENEMY)
        {
            Enemies.Add(newChar);
            newChar.FacePostion(new Vector3( p.x - 100.0f, 0.0f, p.z ),true);
        }
		
		if (parent != null) tempobj.transform.parent = parent;
        if (OverviewMap.instance != null) OverviewMap.instance.addChar(newChar);

        return newChar;
    }

    /// <summary>
    /// Without baking, hides the baked root if it exists and returns. Otherwise it gathers the
    /// objects of mesh and skinned mesh renderers from all listed characters, combines them with
    /// the mesh baker and hides the source models child. It then creates each character's shadow
    /// and combines those with the shadow baker. Call it after spawning, because only characters
    /// already in the lists are combined.
    /// </summary>
    public void AddBakedCharachters()
    {
        if (!enableBaking)
        {
            if (AttackerBaked != null) AttackerBaked.SetActive(false);
            return;
        }

        List<GameObject> FullMeshModels = new List<GameObject>();

        for (int i = 0; i < Attackers.Count; ++i)
        {
            // GetComponentsInChildren also includes the root's own renderers; a renderer that is
            // neither a skinned mesh nor a mesh renderer is not collected.
            Renderer[] renderers = Attackers[i].gameObject.GetComponentsInChildren<Renderer> ();         
            for (int j = 0; j < renderers.Length; j++) {
                SkinnedMeshRenderer skinnedMeshRenderer = renderers [j] as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null) FullMeshModels.Add (skinnedMeshRenderer.gameObject);

                MeshRenderer meshRenderer = renderers [j] as MeshRenderer;
                if (meshRenderer != null) FullMeshModels.Add (meshRenderer.gameObject);                
            }
        }

        for (int j = 0; j < Enemies.Count; ++j)
        {
            Renderer[] renderers = Enemies[j].gameObject.GetComponentsInChildren<Renderer> ();         
            for (int l = 0; l < renderers.Length; l++) {
                SkinnedMeshRenderer skinnedMeshRenderer = renderers [l] as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null) FullMeshModels.Add (skinnedMeshRenderer.gameObject);

                MeshRenderer meshRenderer = renderers [l] as MeshRenderer;
                if (meshRenderer != null) FullMeshModels.Add (meshRenderer.gameObject);
            }
        }

        // All collected objects are added in one call, and Apply then writes the combined result.
        meshBaker.AddDeleteGameObjects(FullMeshModels.ToArray(), null, true);
        meshBaker.Apply(null);

        // Only the baked prefab children are hidden; spawned characters are separate instances
        // made by Instantiate.
        attackerModels.gameObject.SetActive(false);

        List<GameObject> ShadowMeshModels = new List<GameObject>();

        for (int i = 0; i < Attackers.Count; ++i)
        {
           // AddShadow's returned object is what gets combined, so shadows come into existence
           // only after the body meshes are baked.
           ShadowMeshModels.Add( Attackers[i].AddShadow() );
        }

        for (int j = 0; j < Enemies.Count; ++j)
        {
            ShadowMeshModels.Add( Enemies[j].AddShadow() );
        }
 
        shadowBaker.AddDeleteGameObjects(ShadowMeshModels.ToArray(), null, true);
        shadowBaker.Apply(null);

        Transform model_baked = AttackerBaked.transform.Find("CombinedMesh-MeshBaker");
        if (model_baked != null)
        {
            foreach (Transform c in model_baked)
            {
                SkinnedMeshRenderer sk = c.GetComponent<SkinnedMeshRenderer>();
                if (sk != null)
                {
                    // SetMinMax replaces the centre set above, giving fixed local bounds of
                    // -100000 to 100000 on x and z and -10 to 100000 on y, with the centre at y
                    // 49995. Unity culls renderers by these bounds, so the combined mesh is not
                    // culled wherever the characters move.
                    Bounds charbounds = new Bounds();
                    charbounds.center = Vector3.zero;
                    charbounds.SetMinMax(new Vector3(-100000.0f, -10.0f, -100000.0f), new Vector3(100000.0f, 100000.0f, 100000.0f));
                    sk.localBounds = charbounds;
                }                
            }
        }

        // The shadow meshes sit under a differently named child of the shadow root, and their
        // bounds get the same fixed extents.
        Transform model_baked_shield = ShadowBaked.transform.Find("CombinedMesh-MeshBaker-mesh");
        if (model_baked_shield != null)
        {
            foreach (Transform c in model_baked_shield)
            {
                SkinnedMeshRenderer sk = c.GetComponent<SkinnedMeshRenderer>();
                if (sk != null)
                {
                    Bounds charbounds = new Bounds();
                    charbounds.center = Vector3.zero;
                    charbounds.SetMinMax(new Vector3(-100000.0f, -10.0f, -100000.0f), new Vector3(100000.0f, 100000.0f, 100000.0f));
                    sk.localBounds = charbounds;
                }              
            }
        }
    }

    /// <summary>
    /// Combines extra characters' renderers, plus new shadows, into the existing baked meshes.
    /// Unlike AddBakedCharachters, it does not check enableBaking, change bounds, or add the
    /// characters to the side lists, so it relies on Init having assigned both bakers.
    /// </summary>
    public void AddExtraBakedCharachters(List<GameCharacter> Xtras)
    {
       
        List<GameObject> XModels = new List<GameObject>();

        for (int i = 0; i < Xtras.Count; ++i)
        {
            Renderer[] renderers = Xtras[i].gameObject.GetComponentsInChildren<Renderer> ();         
            for (int j = 0; j < renderers.Length; j++) {
                SkinnedMeshRenderer skinnedMeshRenderer = renderers [j] as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null) XModels.Add (skinnedMeshRenderer.gameObject);

                MeshRenderer meshRenderer = renderers [j] as MeshRenderer;
                if (meshRenderer != null) XModels.Add (meshRenderer.gameObject);                
            }
        }

        meshBaker.AddDeleteGameObjects(XModels.ToArray(), null, true);
        meshBaker.Apply(null);

        List<GameObject> XShadows = new List<GameObject>();

        for (int i = 0; i < Xtras.Count; ++i)
        {
           XShadows.Add( Xtras[i].AddShadow() );
        }
 
        shadowBaker.AddDeleteGameObjects(XShadows.ToArray(), null, true);
        shadowBaker.Apply(null);

    }

    /// <summary>
    /// Returns the opposing side's live list, so changes the caller makes affect this manager; in
    /// scene 4 it returns the shared empty list.
    /// </summary>
    public List<GameCharacter> GetTargets(CHAR_SIDE side)
    {
        if (GameCurrentData.SceneID == 4) //ingame replays have no targets
            return Empty;
        else
            return side == CHAR_SIDE.ATTACKER ? Enemies : Attackers;
    }

    /// <summary>
    /// Same as GetTargets, but returns the caller's own side.
    /// </summary>
    public List<GameCharacter> GetAllies(CHAR_SIDE side)
    {
        
        if (GameCurrentData.SceneID == 4) //ingame replays have no targets
            return Empty;
        else
            return side == CHAR_SIDE.ATTACKER ? Attackers : Enemies;
    }

    /// <summary>
    /// Counts living characters on the side whose card id matches; any side other than ATTACKER
    /// counts enemies. For example, three attackers with id 5, one of them dead, gives 2.
    /// </summary>
    public int GetTargetCount(CHAR_SIDE side, int id)
    {
        int ret = 0;

        if (side == CHAR_SIDE.ATTACKER)
        {
            foreach (GameCharacter c in Attackers)
            {
                if (c.state == CHAR_STATE.DEAD) continue;

                if (c.card.id == id)
                    ret++;
            }
        }
        else
        {
            foreach (GameCharacter c in Enemies)
            {
                if (c.state == CHAR_STATE.DEAD) continue;

                if (c.card.id == id)
                    ret++;
            }
        }

        return ret;
    }

    /// <summary>
    /// True when no character on the side is behind a wall, and also when the list is empty.
    /// </summary>
    public bool UnitsNotBehind(CHAR_SIDE _side)
    {
        if (_side == CHAR_SIDE.ATTACKER)
        {
            foreach (GameCharacter c in Attackers)
            {
                if (c.isBehindWall)
                    return false;
            }
        }
        else
        {
            foreach (GameCharacter c in Enemies)
            {
                if (c.isBehindWall)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// An out-of-range index is ignored.
    /// </summary>
    public void MoveAttacker(int index, Vector3 pos)
    {
        if (index < 0 || index >= Attackers.Count)
            return;

        GameCharacter g = Attackers[index];
        g.SetGoTarget(pos, true);
    }

    public void Destroy()
    {
        instance = null;
    }

    /// <summary>
    /// Counts are read before the loops, so characters appended during a Proc call are not
    /// processed until the next call.
    /// </summary>
    public void Proc()
    {
        int attackerSize = Attackers.Count;
        int enemySize = Enemies.Count;

        for (int i = 0; i < attackerSize; i++)
        {
            Attackers[i].Proc();
        }

        for (int i = 0; i < enemySize; i++)
        {
            Enemies[i].Proc();
        }
    }

    public void ProcEndGame()
    {
        int attackerSize = Attackers.Count;
        int enemySize = Enemies.Count;

        for (int i = 0; i < attackerSize; i++)
        {
            Attackers[i].ProcEndGame();
        }

        for (int i = 0; i < enemySize; i++)
        {
            Enemies[i].ProcEndGame();
        }
    }

    public void ResetPaths()
    {
        for (int i = 0; i < Attackers.Count; i++)
        {
            Attackers[i].ResetPaths();
        }

        for (int i = 0; i < Enemies.Count; i++)
        {
            Enemies[i].ResetPaths();
        }
    }

    /// <summary>
    /// Applies a side-wide command to that side's characters, using that side's player manager for
    /// its attack lines and line slots.
    /// </summary>
    public void DoCommand(COMMAND cmd, CHAR_SIDE side)
    {
        List<GameCharacter> alliesList = ( side == CHAR_SIDE.ATTACKER ) ? Attackers : Enemies;
        PlayerManager player = ( side == CHAR_SIDE.ATTACKER ) ? PlayerManager.instance : EnemyManager.enemy;

        switch (cmd)
        {
            // CHARGE switches idle characters (think 0) and defending characters to charging,
            // sends those without a target at the closest one, then opens every attack line of the
            // side's player.
            case COMMAND.CHARGE:

                foreach (GameCharacter c in alliesList)
                {
                    if (c.think == 0 || c.think == CHAR_THINK.DEFENDING)
                    {
                        c.think = CHAR_THINK.CHARGE;

                        if (!c.HasTarget())
                        {
                            c.adjustWithpath = false; 
                            c.AttackClosestTarget(true);
                        }

                    }
                }

                //ENABLE ATTACK LINE
                for (int i = 0; i < player.attackLines.Length; i++)
                {
                    player.attackLines[i].isOpen = true;
                }

                break;

            // ATTACK switches only idle characters, leaves defenders where they are and opens no
            // lines.
            case COMMAND.ATTACK:

                foreach (GameCharacter c in alliesList)
                {
                    if (c.think == 0)
                    {
                        c.think = CHAR_THINK.CHARGE;

                        if (!c.HasTarget())
                        {
                            c.AttackClosestTarget(true);
                        }
                    }
                }

                break;

            case COMMAND.DEFEND:

                float w2 = GridManager.instance.gridW;

                foreach (GameCharacter c in alliesList)
                {
                    // Characters already defending are skipped, so repeating DEFEND does not take
                    // extra line slots for them.
                    if ( c.think == CHAR_THINK.DEFENDING)                    
                        continue;

                    c.think = CHAR_THINK.DEFENDING;

                    Vector3 newpos = c.transform.position;
                    Vector3 linepos;
                    if (side == CHAR_SIDE.ATTACKER)
                    {
                        // When SetCharInLine finds a slot, it supplies the position and the line
                        // index; when it fails, the character keeps its current y and z and
                        // returns to its spawn x.
                        if (!player.SetCharInLine(out linepos, out c.lineIndex))
                        {
                            newpos.x = c.spawnPoint.x;
                        }
                        else newpos = linepos;
                    }
                    else if (side == CHAR_SIDE.ENEMY)
                    {
                        if (!player.SetCharInLine(out linepos, out c.lineIndex))
                        {
                            newpos.x = c.spawnPoint.x;
                        }
                        else newpos = linepos;
                    }

                    // The chosen position becomes the new spawn point, so a later failed line
                    // assignment returns the character to this x.
                    c.spawnPoint = newpos;

                    c.AttackClosestTarget(true);

                }

                break;
        }
    }


}
