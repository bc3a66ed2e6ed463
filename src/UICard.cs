/// <summary>
/// Drives one card tile's marker overlays and its stamina gauge. Awake finds the child overlays by
/// name, then resets every status flag through its property, so each marker starts hidden and the
/// button starts enabled. It also registers a long-press handler that opens the detail popup when a
/// card is bound. The status properties isCostOver, isCantEvolve, isMaxLevel and isUsing each
/// toggle their marker, route through isDimmed and flip enabled, so whichever was set last decides
/// whether the card responds. The stamina methods estimate current stamina the same way: stored
/// stamina plus whole seconds elapsed since the saved user-data time, capped at the maximum.
/// </summary>
public class UICard : xUIButton
{
    /// <summary>
    /// When false, OpenCardShousai returns at once, so holding the card opens nothing.
    /// </summary>
    public bool canOpenShousai = true;

    /// <summary>
    /// Marker overlays looked up by child name in Awake and switched on or off by the status
    /// properties below.
    /// </summary>
    private UnityEngine.GameObject T_use;
    private UnityEngine.GameObject T_cost;
    private UnityEngine.GameObject T_noevo;
    private UnityEngine.GameObject T_maxlevel;
    /// <summary>
    /// Optional marker: it stays null when the prefab has no T_locked child, and isLocked then does
    /// nothing visible.
    /// </summary>
    private UnityEngine.GameObject T_locked;

    /// <summary>
    /// Label showing the pick order that pickNumber writes; it is hidden when there is no pick.
    /// </summary>
    private shadowText T_number;

    /// <summary>
    /// Shaded overlay that isDimmed shows or hides.
    /// </summary>
    private exSprite dimm;

    public shadowText V_attack, V_hp, V_def, V_cost, V_race, V_lvl;
	public shadowText L_attack, L_hp, L_def, L_cost, L_race, L_lvl;
    public shadowText cinfo;

    public xUITimerGauge stamina_bar;
    /// <summary>
    /// Backing value for showGauge. Awake hides the bar regardless of this value, so true here does
    /// not mean the bar is visible.
    /// </summary>
    private bool _showGauge = true;

    private UnityEngine.GameObject DetailGameObject;
    private DLGCharDetail DetailScript;

    public CardManager card;

    /// <summary>
    /// The four required markers must exist as direct children, because .gameObject on a missing
    /// Find result throws. Only T_locked is checked before use.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        T_use = transform.Find("T_use").gameObject;
        T_cost = transform.Find("T_cost").gameObject;
        T_noevo = transform.Find("T_noevo").gameObject;
        T_maxlevel = transform.Find("T_maxlevel").gameObject;

        UnityEngine.Transform temp = transform.Find("T_locked");
        if (temp != null)
        {
            T_locked = temp.gameObject;
        }

        dimm = transform.Find("dimm").GetComponent<exSprite>();
        T_number = transform.Find("T_number").GetComponent<shadowText>();

        // stamina_bar must be assigned in the inspector before Awake runs. The bar stays hidden
        // until InitUserData or showGauge turns it on.
        stamina_bar.gameObject.SetActive(false);

        // The flags are set through their properties, not their fields, so markers and enabled
        // match the flags. Each false setter also undims and re-enables the button, and a
        // pickNumber of -1 hides the number label.
        isDimmed = false;
        isCostOver =  false;
        isUsing = false;
        isCantEvolve = false;
        isMaxLevel = false;
        isLocked = false;
        pickNumber = -1;
        // Empty text hides the info label.
        SetText(string.Empty);
        // The long-press handler opens the detail popup only when a CardManager has been bound to
        // this tile.
        doOnHeld += delegate(ChargedInfo ChargedInfo) {
            UnityEngine.Debug.Log("doOnHeld");
            if (card != null)
            {
                OpenCardShousai();
            }
        };
	}

    /// <summary>
    /// Loads the detail popup prefab from Resources, parents it under this card so it is destroyed
    /// with the card, and hands it the bound card. OnClose and OnOpen are set to empty handlers.
    /// </summary>
    public void OpenCardShousai()
    {
        if (!canOpenShousai)
        {
            return;
        }
        DetailGameObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("gui/popup/DLGCharDetail"));

        if (DetailGameObject != null)
        {
            DetailGameObject.transform.parent = transform;

            DetailScript = DetailGameObject.GetComponent<DLGCharDetail>();

            if (DetailScript != null)
            {
                DetailScript.OnClose = delegate(int x) {
                };
                DetailScript.OnOpen = delegate() {
                };
            }
            DetailScript.card = card;
        }
    }
    /// <summary>
    /// Shows and configures the gauge, starting from the estimated current stamina. Example:
    /// stamina 40 with 15 s elapsed and a maximum of 50 gives 55, which is capped to 50.
    /// </summary>
    public void InitUserData(userCharData ucd)
    {
        if (stamina_bar != null)
        {
            stamina_bar.gameObject.SetActive(true);
            stamina_bar.MaxValue = DataManager.inst.KuniPower.maxStam;
            stamina_bar.MinValue = 0;
            stamina_bar.showDiv = 1;
            // Recovery is one point per whole second between userData.time and Time.time. The cast
            // truncates, so 2.9 s adds 2 points.
            int nx = ucd.stamina + (int)(UnityEngine.Time.time - DataMaster.instance.userData.time);
            if (nx > DataManager.inst.KuniPower.maxStam)
            {
                nx = DataManager.inst.KuniPower.maxStam;
            }
            stamina_bar.InitValue((float)(nx));
            stamina_bar.secRatio = 1;
            stamina_bar.interval = 1;
            stamina_bar.SetValue2(0);
        }
    }

    /// <summary>
    /// Uses the same estimate as InitUserData, but updates an already configured bar, lets it keep
    /// counting (countStop false) and clears the secondary value.
    /// </summary>
    public void ShowCurrentStamina(userCharData ucd)
    {
        if (stamina_bar != null)
        {
            int nx = ucd.stamina + (int)(UnityEngine.Time.time - DataMaster.instance.userData.time);
            if (nx > DataManager.inst.KuniPower.maxStam)
            {
                nx = DataManager.inst.KuniPower.maxStam;
            }
            stamina_bar.SetValue(nx);
            stamina_bar.secRatio = (1);
            stamina_bar.interval = (1);
            stamina_bar.countStop = false;
            stamina_bar.SetValue2(0);
        }
    }

    /// <summary>
    /// Previews a cost. The primary value is the stamina left after paying stamtake, floored at 0.
    /// The secondary value holds the stamina before paying, and counting stops so the preview stays
    /// fixed. Example: current 30 and cost 12.5 give (int)17.5 = 17, with 30 as the secondary
    /// value.
    /// </summary>
    public void ShowTakenStamina(userCharData ucd, float stamtake)
    {
        if (stamina_bar != null)
        {
            int nx = ucd.stamina + (int)(UnityEngine.Time.time - DataMaster.instance.userData.time);
            if (nx > DataManager.inst.KuniPower.maxStam)
            {
                nx = DataManager.inst.KuniPower.maxStam;
            }
            // nx - stamtake is a float, and the cast truncates toward zero.
            int nxx = (int)(nx - stamtake);
            if (nxx < 0) { nxx = 0; }
            stamina_bar.SetValue(nxx);
            stamina_bar.SetValue2(nx);
            stamina_bar.countStop = true;
            stamina_bar.secRatio = (1);
            stamina_bar.interval = (1);
        }
    }

    /// <summary>
    /// Returns how many points the gauge must regain to be full after paying stamtake. At one point
    /// per second, that is also the seconds to full. Example: max 50, current 30 and cost 12 leave
    /// 18, so 32 is returned. The gauge itself is not needed.
    /// </summary>
    public float CalcRecharge(userCharData ucd, float stamtake)
    {
        int nx = ucd.stamina + (int)(UnityEngine.Time.time - DataMaster.instance.userData.time);
        if (nx > DataManager.inst.KuniPower.maxStam)
        {
            nx = DataManager.inst.KuniPower.maxStam;
        }
        int nxx = (int)(nx - stamtake);
        if (nxx < 0) { nxx = 0; }
        float rech = (DataManager.inst.KuniPower.maxStam - nxx);
        return rech;
    }



    /// <summary>
    /// Works like ShowTakenStamina but sets the secondary value to 0, so only the post-cost stamina
    /// is shown. UpdateText is called directly after SetValue.
    /// </summary>
    public void ShowBattleStartStamina(userCharData ucd, float stamtake)
    {
        if (stamina_bar != null)
        {
            int nx = ucd.stamina + (int)(UnityEngine.Time.time - DataMaster.instance.userData.time);
            if (nx > DataManager.inst.KuniPower.maxStam)
            {
                nx = DataManager.inst.KuniPower.maxStam;
            }
            int nxx = (int)(nx - stamtake);
            if (nxx < 0) { nxx = 0; }
            stamina_bar.SetValue(nxx);
            stamina_bar.UpdateText();
            stamina_bar.countStop = true;
            stamina_bar.SetValue2(0);
            stamina_bar.secRatio = (1);
            stamina_bar.interval = (1);
        }
    }
    
	protected override void Update()
    {
        base.Update();
    }

    public override void OnHeld(ChargedInfo cInfo)
    {
        base.OnHeld(cInfo);
    }

    private int _pickNumber;

    /// <summary>
    /// Positive values show the number and dim the card, while zero or negative values hide it. On
    /// clearing, the card is undimmed only if a number was showing. A card dimmed for another
    /// reason, such as isUsing, therefore stays dimmed if it never had a pick number.
    /// </summary>
    public int pickNumber
	{
		get
		{
			return _pickNumber;
		}
		set
		{
            _pickNumber = value;
            if (value > 0)
            {
                T_number.gameObject.SetActive(true);
                T_number.SetText(_pickNumber.ToString());
                isDimmed = true;
            }
            else
            {
                if (T_number.text != string.Empty)
                {
                    isDimmed = false;
                }
                T_number.SetText(string.Empty);
                T_number.gameObject.SetActive(false);
            }
		}
	}

    private bool _isDimmed;

    /// <summary>
    /// Only shows or hides the overlay and never touches enabled. The white tint at 0.7 alpha is
    /// reapplied and committed each time dimming turns on.
    /// </summary>
    public bool isDimmed
	{
		get
		{
			return _isDimmed;
		}
		set
		{
			_isDimmed = value;
			if(_isDimmed)
			{
                if (dimm != null)
                {
                    dimm.gameObject.SetActive(true);
                    dimm.color = new UnityEngine.Color(1, 1, 1, 0.7f);
                    dimm.Commit();
                }
			}
			else
			{
                if (dimm != null)
                {
                    dimm.gameObject.SetActive(false);
                }
			}
		}
	}

    /// <summary>
    /// cinfo must be assigned, and a null txt throws on Length. Empty text hides the label.
    /// </summary>
    public void SetText(string txt)
    {
        cinfo.SetText(txt);
        cinfo.gameObject.SetActive(txt.Length > 0);
    }

    private bool _isCostOver;

    /// <summary>
    /// The status flags share dimm and enabled with no count between them. Clearing this one undims
    /// and re-enables the card even if, for example, isUsing is still true.
    /// </summary>
    public bool isCostOver
    {
        get
        {
            return _isCostOver;
        }
        set
        {
            _isCostOver = value;
            if (_isCostOver)
            {
                if (T_cost != null)
                {
                    T_cost.SetActive(true);
                }
                isDimmed = true;
                enabled = false;
            }
            else
            {
                if (T_cost != null)
                {
                    T_cost.SetActive(false);
                }
                isDimmed = false;
                enabled = true;
            }
        }
    }


    private bool _isCantEvolve;

    /// <summary>
    /// Follows the same pattern as isCostOver, using the T_noevo marker.
    /// </summary>
    public bool isCantEvolve
    {
        get
        {
            return _isCantEvolve;
        }
        set
        {
            _isCantEvolve = value;
            if (_isCantEvolve)
            {
                if (T_noevo != null)
                {
                    T_noevo.SetActive(true);
                }
                isDimmed = true;
                enabled = false;
            }
            else
            {
                if (T_noevo != null)
                {
                    T_noevo.SetActive(false);
                }
                isDimmed = false;
                enabled = true;
            }
        }
    }

    private bool _isMaxLevel;

    /// <summary>
    /// Follows the same pattern as isCostOver, using the T_maxlevel marker.
    /// </summary>
    public bool isMaxLevel
    {
        get
        {
            return _isMaxLevel;
        }
        set
        {
            _isMaxLevel = value;
            if (_isMaxLevel)
            {
                if (T_maxlevel != null)
                {
                    T_maxlevel.SetActive(true);
                }
                isDimmed = true;
                enabled = false;
            }
            else
            {
                if (T_maxlevel != null)
                {
                    T_maxlevel.SetActive(false);
                }
                isDimmed = false;
                enabled = true;
            }
        }

    }


    private bool _isUsing;

    /// <summary>
    /// Follows the same pattern as isCostOver. T_use is shared with isInParty, so clearing either
    /// flag hides the marker for both.
    /// </summary>
    public bool isUsing
    {
        get
        {
            return _isUsing;
        }
        set
        {
            _isUsing = value;
            if (_isUsing)
            {
                if (T_use != null)
                {
                    T_use.SetActive(true);
                }
                isDimmed = true;
                enabled = false;
            }
            else
            {
                if (T_use != null)
                {
                    T_use.SetActive(false);
                }
                isDimmed = false;
                enabled = true;
            }
        }
    }


    private bool _isInParty;

    /// <summary>
    /// Shows the same T_use marker as isUsing but leaves dimming and enabled alone, so a party card
    /// stays tappable.
    /// </summary>
    public bool isInParty
    {
        get
        {
            return _isInParty;
        }
        set
        {
            _isInParty = value;
            if (_isInParty)
            {
                if (T_use != null)
                {
                    T_use.SetActive(true);
                }
            }
            else
            {
                if (T_use != null)
                {
                    T_use.SetActive(false);
                }
            }
        }
    }


    /// <summary>
    /// Unlike the other setters, this one does not null-check stamina_bar.
    /// </summary>
    public bool showGauge
    {
        get
        {
            return _showGauge;
        }
        set
        {
            _showGauge = value;
            stamina_bar.gameObject.SetActive(_showGauge);
        }
    }


    private bool _isLocked;

    /// <summary>
    /// Toggles the marker only; locking neither dims nor disables the card.
    /// </summary>
    public bool isLocked
    {
        get
        {
            return _isLocked;
        }
        set
        {
            _isLocked = value;
            if (_isLocked)
            {
                if (T_locked != null)
                {
                    T_locked.SetActive(true);
                }
            }
            else
            {
                if (T_locked != null)
                {
                    T_locked.SetActive(false);
                }
            }
        }
    }
	
	/// <summary>
	/// Write-only setters that format a number into its value label. Labels left unassigned are
	/// skipped.
	/// </summary>
	public int P_hp {
		set {
			if (V_hp != null) {
				V_hp.SetText (value.ToString ());
			}
		}
	}

	public int P_attack {
		set {
			if (V_attack != null) {
				V_attack.SetText (value.ToString ());
			}
		}
	}

	public int P_def {
		set {
			if (V_def != null) {
				V_def.SetText (value.ToString ());
			}
		}
	}
	
	public int P_cost {
		set {
			if (V_cost != null) {
				V_cost.SetText (value.ToString ());
			}
		}
	}
	
	public int P_lvl {
		set {
			if (V_lvl != null) {
				V_lvl.SetText (value.ToString ());
			}
		}
	}
	
	/// <summary>
	/// Race is written as given, with no formatting.
	/// </summary>
	public string P_race {
		set {
			if (V_race != null) {
				V_race.SetText (value);
			}
		}
	}

}
