/*
 * Plays background music on this object's AudioSource, loading the clip through DownloadManager
 * from the documents folder. Static volume, enable, pause and resume calls share one static
 * AudioSource and one level value. Init must run before SetLevel, since SetLevel uses the source
 * without checking it.
 */
using UnityEngine;

public class soundbgm : MonoBehaviour {
    public string song = "";
    public static soundbgm inst = null;
    
    AudioClip loadedBGM = null;
    static AudioSource audiosrc;
    static bool isPaused = false;
    /// <summary>
    /// Serves as both volume, from 0 to 1, and on/off flag, where 0 means off.
    /// </summary>
    private static float slevel = 1;
    void Awake()
    {
        inst = this;
        if(song!=null && song.Length>0)
            StartBGM(song);
    }

    /// <summary>
    /// The load is asynchronous, and Init runs only if the loaded object is not null. An empty name
    /// starts nothing.
    /// </summary>
    public void StartBGM(string _name) {
        song = _name;
        if (song.Length > 0)
            StartCoroutine(DownloadManager.LoadAsset("file://" + DownloadManager.GetDocumentsPath() + "/sound/file/", "bgm_ios", song, typeof(AudioClip),
                                                delegate(){
                                                           if (DownloadManager.loadedObject != null) {
                                                               Debug.Log("loaded " + song);
                                                               Init(song, DownloadManager.loadedObject as AudioClip);
                                                           }
                                                        }));
    }

    /// <summary>
    /// Play is called on every Init, because slevel is set to 1 just before the check.
    /// </summary>
    public void Init(string bgm,AudioClip ebgm = null)
    {
        audiosrc = GetComponent<AudioSource>();
        if (ebgm != null) {
            loadedBGM = ebgm;
            audiosrc.clip = ebgm;
        } else {
            slevel = 0;
        }
        if (!PlayerPrefs.HasKey("GAME_SETTING_BGM")) {
            PlayerPrefs.GetFloat("GAME_SETTING_BGM", 50);
        }
        SetLevel(PlayerPrefs.GetFloat("GAME_SETTING_BGM", 50));
        slevel = 1;
        if (slevel > 0) {
            audiosrc.Play();
        }
        isPaused = false;
    }

    /// <summary>
    /// Plays only on a switch from off to on and stops only on a switch from on to off. The volume
    /// is not touched, so after SetLevel(50) gives 0.5, SetEnabled(true) sets slevel to 1 without
    /// calling Play.
    /// </summary>
    public static void SetEnabled(bool en) {
        if (en && slevel == 0) {
            if (audiosrc) {
                audiosrc.Play();
            }
        } else if (!en && slevel != 0) {
            if (audiosrc) {
                audiosrc.Stop();
            }
        }
        slevel = en?1:0;
    }

    /// <summary>
    /// 50 becomes a volume of 0.5, and 0 also marks music as off for the other calls.
    /// </summary>
    public static void SetLevel(float lvl) {
        slevel = lvl / 100.0f;
        audiosrc.volume = slevel;
    }

    /// <summary>
    /// Pauses when the level is above zero and stops otherwise; isPaused is set either way, so
    /// Resume can act.
    /// </summary>
    public static void Pause()
    {
        isPaused = true;
        if (audiosrc) {
            if (slevel > 0) {
                audiosrc.Pause();
            }
            else
            {
                audiosrc.Stop();
            }
        }
    }

    /// <summary>
    /// Acts only after Pause, so a Resume without a Pause before it does nothing.
    /// </summary>
    public static void Resume()
    {
        if (isPaused) {
            isPaused = false;
            if (audiosrc) {
                if (slevel > 0) {
                    audiosrc.Play();
                }
                else
                {
                    audiosrc.Stop();
                }
            }
        }
    }

    /// <summary>
    /// Destroys the loaded clip asset outright, with asset destruction allowed, and clears the
    /// statics so that the static calls skip the missing source.
    /// </summary>
    void OnDestroy()
    {
        if (loadedBGM != null) {
            DestroyImmediate(loadedBGM, true);
        }
        audiosrc = null;
        inst = null;
    }
}
