/*
 * Builds a persistent sound-effect bank from a prefab and loads numbered clips from Resources. The
 * saved effect volume is applied to every child AudioSource. Create must be used to build it,
 * because Init and the static SetLevel rely on instance already being set.
 */
using UnityEngine;
using System.Collections.Generic;

public class soundbank : csoundbank {
    static int _instanceNo = 0;
	private int SECOUNT;
    public System.Action OnClipsLoaded;
    public static soundbank instance = null;
    /// <summary>
    /// Only the first call builds the bank. nSources is the clip count, and pref chooses the
    /// folder, as in sound/file/&lt;pref&gt;/SE_&lt;i&gt;.
    /// </summary>
    public static void Create(int nSources,string pref) {
        if (!instance) {
            GameObject g = GameObject.Instantiate(Resources.Load("prefabs/audio/SoundManager")) as GameObject;
            g.name = "SoundManager";
            instance = g.GetComponent<soundbank>();
			instance.SECOUNT = nSources;
            instance.Init(pref);
        }
    }
    public void Init(string pref) {
        AudioSource[] audios = this.gameObject.GetComponentsInChildren<AudioSource>();
        audiosrc = new AudioSource[audios.Length];
        int cc = 0;
        nSrc = audios.Length;
        foreach (AudioSource a in audios) {
            audiosrc[cc] = a;
            audiosrc[cc].loop = false;
            cc++;
        }
        if (!PlayerPrefs.HasKey("GAME_SETTING_SE"))
        {
            // GetFloat with a default does not store a key, so an unset preference simply yields
            // 80 on the next line.
            PlayerPrefs.GetFloat("GAME_SETTING_SE", 80);
        }
        SetLevel(PlayerPrefs.GetFloat("GAME_SETTING_SE", 80));
		LoadClips(SECOUNT,pref);
        GameObject.DontDestroyOnLoad(this.gameObject);
    }

    public void Update() {

    }

    /// <summary>
    /// Maps a 0 to 100 setting to volume, so 80 becomes 0.8 on every source.
    /// </summary>
    public void _SetLevel(float lvl) {
        for (int cc = 0; cc < audiosrc.Length; cc++) {
            audiosrc[cc].volume = lvl/100.0f;
        }
    }

    public static void SetLevel(float lvl) {
        if (instance) {
            instance._SetLevel(lvl);
        }
    }

    public void OnDestroy() {
		for (int cc = 0; cc < SECOUNT; cc++) {
			aclips[cc] = null;
		}
        instance = null;
    }

    /// <summary>
    /// With secount 3 the clips SE_0, SE_1 and SE_2 are loaded, and any that are missing stay null.
    /// When reached through Create, only a handler already attached to OnClipsLoaded at that point
    /// is called.
    /// </summary>
    public void LoadClips(int secount,string pref)
    {
        SECOUNT = secount;
        aclips = new AudioClip[SECOUNT];
        List<string> aList = new List<string>();
        for (int i = 0; i < SECOUNT; i++) {
            aList.Add("SE_" + i);
        }
        for (int i = 0; i < SECOUNT; i++) {
            aclips[i] = Resources.Load("sound/file/" + pref + "/SE_" + i) as AudioClip;
        }
        loaded = true;
        csound.Init(this.gameObject);
        if (OnClipsLoaded != null) {
            OnClipsLoaded();
        }
    }
}
