/*
 * Shows a new-message badge for a guild board and polls that board while the user belongs to a
 * guild. SetRunning reads the guild id, shows or hides header tab 8 and this object, and starts
 * polling. Update then calls Poll each frame; Poll counts pollDelay down and, once it drops below
 * zero, starts one fetch through a per-platform path. Each fetch sets isGettingMessages, which
 * blocks further polls until GetMessageOK clears it. GetMessageOK counts messages newer than the
 * stored BOARD_LAST_STAMP, updates the badge and boardData, and may reload user data.
 * SendKeiMessage posts a message through the same request and callback.
 */
using UnityEngine;

public class UIKeijiban : xUIButton
{
    //メッセージを何かリクエストしたら通知する場所
    public exSprite nbg;
    public shadowText postN;
    //各更新を行う
    public bool running;
    public bool isGettingMessages;
    private int guild_id;

    private float pollDelay;
    /// <summary>
    /// Seconds between fetches once a fetch has started; Awake raises it to 10 when running in the
    /// editor.
    /// </summary>
    private float POLL_DELAY = 3;

    public DLGKeijiban dialog;
    public guildBoardDataObject boardData;
    public bool msgUpdated = true;

    /// <summary>
    /// Set only by SendKeiMessage for type 1 messages, so that the next GetMessageOK records
    /// lastrequestval once and then clears the flag.
    /// </summary>
    private bool setRequestTime;

    protected override void Awake()
    {
        base.Awake();
        SetNewMessageCount(0);
        running = false;
        isGettingMessages = false;
        msgUpdated = true;
        // The object starts inactive; only SetRunning turns it on, and only for a guild member.
        gameObject.SetActive(false);
        
        if (Application.platform == RuntimePlatform.OSXEditor ||
        Application.platform == RuntimePlatform.WindowsEditor)
        {
            POLL_DELAY = 10f;
        }
    }

    public void SetRunning(bool on)
    {
        //最初に所属ギルドか調べる
        guild_id = DataMaster.instance.userData.guildData.guild_id;
        if (guild_id != 0)
        {
            MenuMain.inst.Header.Tabs[8].SetActive(true);

            // The tab's "bg" child is a marker for a war that has not been opened yet.
            GameObject b = MenuMain.inst.Header.Tabs[8].transform.Find("bg").gameObject;
            bool show = false;

            if (DataMaster.instance.userData.guildData.wars != null && DataMaster.instance.userData.guildData.wars.Count > 0)
            {
                for(int i = 0; i < DataMaster.instance.userData.guildData.wars.Count;i++)
                {
                    // Only the first war with status below 2 is checked. The marker shows if its
                    // startstamp is later than the stored GUILD_WAR_OPEN_STAMP: 1500 against 1200
                    // shows it, 1200 against 1200 does not.
                    if(DataMaster.instance.userData.guildData.wars[i].status < 2)
                    {
                        int openstamp = DataMaster.instance.userData.guildData.wars[i].startstamp;
                        if (openstamp > PlayerPrefs.GetInt("GUILD_WAR_OPEN_STAMP", 0))
                        {
                            show = true;
                        }
                        // Any later wars in the list are not examined.
                        break;
                    }
                }
            }
            b.SetActive(show);
        }
        else
        {
            MenuMain.inst.Header.Tabs[8].SetActive(false);
        }
        //ギルドのメンバーなら有効
        if (guild_id != 0)
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }

            // The running flag is only assigned when it is currently false. RequestNow zeroes the
            // delay so that the next Update fetches at once instead of waiting POLL_DELAY.
            if (!running)
            {
                running = on;
                RequestNow();
            }
        }
        else
        {
            gameObject.SetActive(false);
            running = false;
        }
    }

    public void Poll()
    {
        //ポーリング条件
        if (!isGettingMessages)
        {
            // The countdown only runs while no request is in flight. Each fetch method resets
            // pollDelay to POLL_DELAY when it starts.
            pollDelay -= Time.deltaTime;
            if (pollDelay < 0)
            {
                if(Application.platform ==RuntimePlatform.IPhonePlayer)
                {
                    GetKeiMessage();
                }
                else if(Application.platform == RuntimePlatform.Android)
                {
                    GetKeiMessageAndroid();
                }
                else
                {
                    GetKeiMessagePlayer();
                }

            }
        }
    }

    protected override void Update()
    {
        base.Update();
        //ギルドのメンバーなら有効
        if (running)
        {
            Poll();
        }
    }

    public void GetKeiMessagePlayer()
    {
		pollDelay = POLL_DELAY;
        isGettingMessages = true;
		// A fresh object that the request fills; GetMessageOKCB later reads it through the null
		// default of GetMessageOK.
		boardData = new guildBoardDataObject();

		guildBoardRequestParam sParam = new guildBoardRequestParam();
		sParam.guild_id = guild_id;
		sParam.action = "get";
		
		DataRequest reqProc = new DataRequest(DataRequest.REQUEST_NAME.GUILD_KEIJIBAN);
		reqProc.SetParam(sParam);
		reqProc.dataObject = boardData;
		reqProc.isQuiet = true;
        reqProc.canDrop = true;

        //34utilのInitを通るので、強制フラグを送る
        DataControl.inst.StartRequest(reqProc, base.gameObject, "GetMessageOKCB",null, delegate(string msg) 
        {
            GetMessageOKCB();
        }, true);
    }

    /// <summary>
    /// アンドロイド用（androidUtilがおかしいので）
    /// </summary>
    public void GetKeiMessageAndroid()
    {
        pollDelay = POLL_DELAY;
        // The job must eventually reach GetMessageOK. Only that method clears isGettingMessages,
        // and until it does, Poll never fetches again.
        isGettingMessages = true;

        var androidjob = new DroidKeijibanJob();
        androidjob.guild_id = guild_id;
        androidjob.gobj = this;
        androidjob.ThreadFunction();
    }

    /// <summary>
    /// iOS用（スレッド使わないように）
    /// </summary>
    public void GetKeiMessage()
    {
        pollDelay = POLL_DELAY;
        isGettingMessages = true;

        var job = new KeijibanJob();
        job.guild_id = guild_id;
        job.gobj = this;
        // No work is attached to the job's finish hook here.
        job.doOnFinished = ()=>{};
        job.Start();
    }

    public void SendKeiMessage(string msgText, int type = 0)
    {
        // Sending does not reset pollDelay. The flag only pauses polling until GetMessageOK runs.
        isGettingMessages = true;

        boardData = new guildBoardDataObject();

        guildBoardRequestParam sParam = new guildBoardRequestParam();
        sParam.guild_id = guild_id;
        sParam.action = "send";
        sParam.msg = msgText;
        sParam.mtype = type;

        // Type 1 messages carry the current kuni_reinforce_cost as engunMaxCost. Every other type
        // sends 0.
        if (type == 1)
        {
            sParam.engunMaxCost = DataManager.inst.KuniPower.kuni_reinforce_cost;
            setRequestTime = true;
        }
        else
        {
            sParam.engunMaxCost = 0;
            setRequestTime = false;
        }

        DataRequest reqProc = new DataRequest(DataRequest.REQUEST_NAME.GUILD_KEIJIBAN);
        reqProc.SetParam(sParam);
        reqProc.dataObject = boardData;
        reqProc.isQuiet = true;
        reqProc.canDrop = true;

        //34utilのInitを通るので、強制フラグを送る
        DataControl.inst.StartRequest(reqProc, base.gameObject, "GetMessageOKCB",null, delegate(string msg) 
        {
			GetMessageOKCB();
        }, true);
    }

    public void GetMessageOKCB()
    {
        GetMessageOK();
    }

    /// <summary>
    /// A job can pass its own data object. When none is given, boardData filled by a request is
    /// used.
    /// </summary>
    public void GetMessageOK(guildBoardDataObject bdata = null)
    {
        if (bdata == null)
        {
            bdata = boardData;
        }

        //データがあったらチェック。
        int lastStamp = PlayerPrefs.GetInt("BOARD_LAST_STAMP", 0);
        int countNew = 0;
        // The count assumes the newest messages come first and stops at the first one not newer
        // than lastStamp. With stamps 50, 40, 30 and lastStamp 40, the count is 1.
        if (bdata.bmessages != null && bdata.bmessages.Count > 0)
        {
            for (int i = 0; i < bdata.bmessages.Count; i++)
            {
                if (bdata.bmessages[i].sentstamp > lastStamp)
                {
                    countNew++;
                }
                else
                {
                    break;
                }
            }
            SetNewMessageCount(countNew);
        }
        else
        {
            SetNewMessageCount(0);
        }

        //新着件数が0より多いか、データが更新される初回だったら開封しなおし
        if (countNew > 0 || boardData == null)
        {
            boardData = bdata;
            msgUpdated = true;

            if (dialog != null)
            {
                dialog.showDelay = 0;
            }
        }

        if (bdata.needsReload)
        {
            MenuMain.inst.RefreshUserData(true);
        }

        if (setRequestTime)
        {
            // Stores the negative of the whole seconds since userData.time. For example, Time.time
            // 130.7 and time 100 give -(int)30.7 = -30.
            DataMaster.instance.userData.guildData.lastrequestval = ((-(int)(Time.time - DataMaster.instance.userData.time)));
            setRequestTime = false;
        }

        // Cleared last, so the next Poll can resume the countdown only after all of this has been
        // applied.
        isGettingMessages = false;
    }

    public void RequestNow()
    {
        // With 0, the next Poll subtracts deltaTime, drops below zero and fetches, unless a
        // request is already in flight.
        pollDelay = 0;
    }

    public void ClearBoard()
    { 
        SetRunning(false);
        SetNewMessageCount(0);
        PlayerPrefs.SetInt("BOARD_LAST_STAMP", 0); //掲示板の最終掲示日付学習ももちろんパーっと消しちゃう。
    }

    public void SetNewMessageCount(int nm)
    {
        // Zero hides the badge but leaves postN's old text in place.
        if (nm == 0)
        {
            nbg.gameObject.SetActive(false);
        }
        else
        {
            nbg.gameObject.SetActive(true);
            postN.text = nm.ToString();
        }
    }
}
