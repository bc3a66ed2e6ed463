/*
 * Popup showing one unit's full detail: element and race art, level-based stats, rarity stars,
 * skill and leader skill text, a 3D model, and buttons to power up, evolve or open a linked unit.
 * StartChild binds child objects to fields by name. Init then builds or reads a CardManager, and
 * SetCard fills every display from card.data, indexing per-level arrays with card.level - 1. A
 * unit whose hp at its current level is 1 is treated as a muse: its combat and skill fields are
 * blanked and no model is made. The model stays inactive until FinishPopup and is hidden again on
 * Close.
 */
using UnityEngine;
using System;

public class DLGCharDetail : CommonPopup
{
    public int exp;
    public CardManager card;

    shadowText V_hp;
    shadowText V_attack;
    shadowText V_lvl;
    shadowText V_maxlvl;
    shadowText V_speed;
    shadowText V_racedesc;
    shadowText V_def;

    shadowText V_skcharge;
    shadowText V_skillname;
    shadowText V_skgrade;
    shadowText V_shape;

    shadowText V_leadership;
    shadowText V_target;

    shadowText V_rate;
    shadowText V_skpower;

    shadowText V_race;

    shadowText V_count;
    shadowText V_range;
    shadowText V_ambush;
    shadowText V_flank;
    shadowText V_leaderskill;

    shadowText DT_skilldesc;

    TextMesh V_rarity;

    shadowText T_name;

    exSprite charBigImage;
    exSprite element_icon;
    exSprite race_icon;
    exSprite card_border;
    exSprite skill_icon;

    GameObject bgimage;

    GameObject B_name;
    GameObject B_stats;

    GameObject model_3d;

    public exSprite [] rarity_stars;

    /// <summary>
    /// Used with exp and level only when no card is assigned before Init; Init then builds a
    /// CardManager from them. If a card is assigned, all three are overwritten from it.
    /// </summary>
    public int id = -1;
    public int level = 1;

    /// <summary>
    /// Recomputed in SetCard; false hides the power-up and evolve buttons.
    /// </summary>
    public bool hasAction = true;

    GameObject powerup_button;
    GameObject evolve_button;
    GameObject GoLink_button;

    /// <summary>
    /// Each recognized child name stores its component or GameObject in the matching field. Names
    /// not listed, and iconTex, are ignored. SetCard reads these fields without null checks, except
    /// skill_icon and evolve_button.
    /// </summary>
    protected override void StartChild(Transform child)
    {
        base.StartChild(child);

        switch (child.name)
        {
            case "V_hp":
                V_hp = child.GetComponent<shadowText>();
                break;
            case "B_name":
                B_name = child.gameObject;
                break;
            case "B_stats":
                B_stats = child.gameObject;
                break;
            case "bg":
                bgimage = child.gameObject;
                break;
            case "V_attack":
                V_attack = child.GetComponent<shadowText>();
                break;
            case "V_lvl":
                V_lvl = child.GetComponent<shadowText>();
                break;
            case "V_maxlvl":
                V_maxlvl = child.GetComponent<shadowText>();
                break;
            case "V_range":
                V_range = child.GetComponent<shadowText>();
                break;
            case "V_speed":
                V_speed = child.GetComponent<shadowText>();
                break;
            case "T_name":
                T_name = child.GetComponent<shadowText>();
                break;
            case "DT_skilldesc":
                DT_skilldesc = child.GetComponent<shadowText>();
                break;
            case "V_shape":
                V_shape = child.GetComponent<shadowText>();
                break;
            case "V_rarity":
                V_rarity = child.GetComponent<TextMesh>();
                break;
            case "V_racedesc":
                V_racedesc = child.GetComponent<shadowText>();
                break;
            case "V_ambush":
                V_ambush = child.GetComponent<shadowText>();
                break;
            case "V_flank":
                V_flank = child.GetComponent<shadowText>();
                break;
            case "V_leaderskill":
                V_leaderskill = child.GetComponent<shadowText>();
                break;
            case "V_count":
                V_count = child.GetComponent<shadowText>();
                break;
            case "button_powerup":
                powerup_button = child.gameObject;
                break;
            case "button_evolve":
                evolve_button = child.gameObject;
                break;
            case "button_linked":
                GoLink_button = child.gameObject;
                break;
            case "V_def":
                V_def = child.GetComponent<shadowText>();
                break;
            case "V_skcharge":
                V_skcharge = child.GetComponent<shadowText>();
                break;
            case "V_skpower":
                V_skpower = child.GetComponent<shadowText>();
                break;
            case "V_race":
                V_race = child.GetComponent<shadowText>();
                break;
            case "V_skillname":
                V_skillname = child.GetComponent<shadowText>();
                break;
            case "V_skgrade":
                V_skgrade = child.GetComponent<shadowText>();
                break;
            case "skill_icon":
                skill_icon = child.GetComponent<exSprite>();
                break;
            case "V_leadership":
                V_leadership = child.GetComponent<shadowText>();
                break;
            case "V_target":
                V_target = child.GetComponent<shadowText>();
                break;
            case "V_rate":
                V_rate = child.GetComponent<shadowText>();
                break;
            case "iconTex":
                break;
            case "charBigImage":
                charBigImage = child.GetComponent<exSprite>();
                break;
            case "element_icon":
                element_icon = child.GetComponent<exSprite>();
                break;
            case "race_icon":
                race_icon = child.GetComponent<exSprite>();
                break;
            case "card_border":
                card_border = child.GetComponent<exSprite>();
                break;
        }
    }

    /// <summary>
    /// An assigned card wins over the id/exp/level fields, so a caller such as GoLink can preset
    /// card and get its exact state shown.
    /// </summary>
    public override void Init()
    {
        if (card == null)
        {
            card = new CardManager();
            card.Init(id, exp, level);
        }
        else
        {
            id = card.id;
            level = card.level;
            exp = card.exp;
        }

        SetCard();

        localizing();
    }

    void SetCard()
    {
        // A uniqueID of 0 marks a card the player does not own. Any scene other than SceneID 0
        // also turns actions off.
        hasAction = (card.uniqueID != 0);

        if (GameCurrentData.SceneID != 0)
        {
            hasAction = false;
        }

        int _elem = card.data.element;
        var _element = DataMaster.instance.systemData.GetElementDataByID(_elem);

        // Each renderer gets a new Material copied from its sharedMaterial before the texture is
        // swapped, so the shared asset and other objects using it keep their texture.
        Material _bgmaterial = new Material(bgimage.GetComponent<Renderer>().sharedMaterial);
        _bgmaterial.mainTexture = DownloadManager.LoadTexture("images/elembg/element_bg_" + _element.element_id, 1, false);
        bgimage.GetComponent<Renderer>().material = _bgmaterial;

        Material _elementmaterial = new Material(element_icon.GetComponent<Renderer>().sharedMaterial);
        _elementmaterial.mainTexture = DownloadManager.LoadTexture("images/element/elem_" + _element.element_id, 1, false);
        element_icon.GetComponent<Renderer>().material = _elementmaterial;

        Material _racematerial = new Material(race_icon.GetComponent<Renderer>().sharedMaterial);
        _racematerial.mainTexture = DownloadManager.LoadTexture("images/race/race_" + card.data.race, 1, false);
        race_icon.GetComponent<Renderer>().material = _racematerial;

        Material _bdmaterial = new Material(card_border.GetComponent<Renderer>().sharedMaterial);
        _bdmaterial.mainTexture = DownloadManager.LoadTexture("images/elembg/element_bd_" + _element.element_id, 1, false);
        card_border.GetComponent<Renderer>().material = _bdmaterial;

        float _att_speed = 1f / (float)card.data.attackRate[card.level - 1];

        // Per-level arrays are 1-based by level: level 1 reads index 0. An hp of exactly 1 selects
        // the muse layout used throughout this method.
        bool isMuse = (card.data.hp[card.level - 1] == 1);

        if (isMuse)
        {
            V_hp.SetText(string.Empty);
            V_attack.SetText(string.Empty);
            V_range.SetText(string.Empty);
            V_speed.SetText(string.Empty);
            V_ambush.SetText(string.Empty);
            V_flank.SetText(string.Empty);
            V_count.SetText(string.Empty);
            V_def.SetText(string.Empty);
        }
        else
        {
            // unit count is affecting the value
            float _adjust = (float)card.data.ucount(card.level) / (float)12;

            // Displayed hp is scaled by unit count over 12 and truncated. Example: hp 1200 with a
            // unit count of 6 gives 1200 * 0.5 = 600.
            V_hp.SetText(((int)((float)card.data.hp[card.level - 1] * _adjust)).ToString());
            V_attack.SetText(card.data.attack[card.level - 1].ToString());
            V_range.SetText(card.data.attackDistance[card.level - 1].ToString());
            V_speed.SetText(card.data.speed[card.level - 1].ToString());
            // Ambush and flank are fractions shown as whole numbers: 0.25 is shown as 25, with any
            // remainder truncated.
            V_ambush.SetText(((int)(card.data.ambushing[card.level - 1] * 100f)).ToString());
            V_flank.SetText(((int)(card.data.flanking[card.level - 1] * 100f)).ToString());
            V_count.SetText(card.data.ucount(card.level).ToString());
            V_def.SetText(card.data.defense[card.level - 1].ToString());
        }

        V_lvl.SetText(card.level.ToString());
        V_maxlvl.SetText(card.data.maxlevel.ToString());

        T_name.SetText(card.data.name);

        // The rarity's rdesc text is parsed as the star count.
        rarityDataObject _rar = DataMaster.instance.systemData.GetRarityObjectByID(card.data.rarity);

        int _starcount = 1;
        Int32.TryParse(_rar.rdesc, out _starcount);

        // Stars are spaced 50 apart and centred on x = 0. For 4 stars: -(2 * 50) + 25 = -75,
        // giving -75, -25, 25, 75. For 3 stars: -(1 * 50) = -50, giving -50, 0, 50. One star stays
        // at 0.
        float _xoffset = 0;
        if (_starcount > 1)
        {
            if (_starcount % 2 == 0)
            {
                _xoffset = -(_starcount / 2 * 50) + 25;
            }
            else
            {
                _xoffset = -((_starcount - 1) / 2 * 50);
            }
        }

        // Only the first _starcount entries are positioned; rarity_stars must hold at least that
        // many.
        for (int i = 0; i < _starcount; i++)
        {
            rarity_stars[i].transform.localPosition = new Vector3(_xoffset + (i * 50), 0f, -75f);
        }

        // Unused stars are deactivated rather than destroyed.
        for (int i = _starcount; i < rarity_stars.Length; i++)
        {
            rarity_stars[i].gameObject.SetActive(false);
        }

        skillDataCard _skill = DataMaster.instance.skillData.GetCardDataByID(card.data.skillID);

        string _desc = xUtil.ResolveTextSize(_skill.desc, 12, 4, true, true, false);

        if (isMuse)
        {
            DT_skilldesc.SetText(string.Empty);
            V_skcharge.SetText(string.Empty);
            V_skillname.SetText(string.Empty);
            V_skgrade.SetText(string.Empty);
            V_skpower.SetText(string.Empty);
            V_leaderskill.SetText(string.Empty);
        }
        else
        {
            // The skill grade is 1-based, so grade 1 reads cost[0] and damage[0].
            int _skill_grade = card.data.skillGrade[card.level - 1];

            DT_skilldesc.SetText(_desc);
            V_skcharge.SetText(_skill.cost[_skill_grade - 1].ToString());
            V_skillname.SetText(_skill.name);
            V_skgrade.SetText(_skill_grade.ToString());
            V_skpower.SetText(_skill.damage[_skill_grade - 1].ToString());

            // A missing leader skill shows the localized NONE text instead.
            leaderSkillObject _lskill = DataMaster.instance.systemData.GetLeaderSkillById(card.data.leader_skill_id);

            if (_lskill != null)
            {
                V_leaderskill.SetText(_lskill.desc);
            }
            else
            {
                V_leaderskill.SetText(LocalStrings.getText("NONE"));
            }
        }

        V_leadership.SetText(card.data.leadership.ToString());

        raceDataObject _race = DataMaster.instance.systemData.GetRaceObjectByID(card.data.race);

        // This fixed name is shown when the race lookup returns null.
        string _racename = "エルフ";
        if (_race != null)
        {
            _racename = _race.name;
        }
        V_race.SetText(_racename);

        // _race may be null here; the description is then left empty.
        V_racedesc.SetText(_race != null ? xUtil.ResolveTextSize(_race.desc, 15, 2, true, true, false) : string.Empty);

        // targetType 0 shows GROUND; any other value shows AIR.
        if (card.data.targetType == 0)
        {
            V_target.SetText(LocalStrings.getText("GROUND"));
        }
        else
        {
            V_target.SetText(LocalStrings.getText("AIR"));
        }

        // Unowned cards, or any scene other than SceneID 0, hide both action buttons entirely.
        // Owned cards instead get the buttons grayed and disabled.
        if (hasAction == false)
        {
            evolve_button.SetActive(false);
            powerup_button.SetActive(false);
        }
        else
        {
            // Evolve is unavailable when there is no evolve list, the list is empty, or its first
            // entry has no positive target id. Only the first entry is checked.
            if (card.data.evolve == null || card.data.evolve.Count == 0 || card.data.evolve[0].evolve_targetid <= 0)
            {
                if (evolve_button != null)
                {
                    xUIButton comp = evolve_button.GetComponent<xUIButton>();
                    comp.enabled = false;

                    comp.SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
                    comp.SetTextColor(new Color(0.5f, 0.5f, 0.5f, 1f));
                }

            }

            // Power-up is grayed when the card reports max level or its level equals the data's
            // maxlevel.
            if (card.isMaxLevel || card.level == card.data.maxlevel)
            {
                xUIButton comp = powerup_button.GetComponent<xUIButton>();
                comp.enabled = false;

                comp.SetColor(new Color(0.5f, 0.5f, 0.5f, 1f));
                comp.SetTextColor(new Color(0.5f, 0.5f, 0.5f, 1f));
            }
        }

        // This check is independent of hasAction, so the link button still shows on unowned cards,
        // including nested linked dialogs.
        if (card.data.linked_char_id <= 0)
        {
            GoLink_button.SetActive(false);
        }

        // For muse units, skill 1's icon is loaded but the sprite's alpha is set to 0, so nothing
        // shows.
        if (skill_icon != null)
        {
            if (isMuse)
            {
                Material _skillmat = new Material(skill_icon.gameObject.GetComponent<Renderer>().sharedMaterial);
                _skillmat.mainTexture = DownloadManager.LoadTexture("images/skill/icon/sk_" + (1).ToString("D4"), 1, false);
                skill_icon.gameObject.GetComponent<Renderer>().material = _skillmat;
                skill_icon.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0f);
            }
            else
            {
                Material _skillmat = new Material(skill_icon.gameObject.GetComponent<Renderer>().sharedMaterial);
                _skillmat.mainTexture = DownloadManager.LoadTexture("images/skill/icon/sk_" + _skill.id.ToString("D4"), 1, false);
                skill_icon.gameObject.GetComponent<Renderer>().material = _skillmat;
            }
        }

        Material _bg = new Material(charBigImage.gameObject.GetComponent<Renderer>().sharedMaterial);
        // The big picture path pads the unit id to 7 digits; skill icons above use 4.
        _bg.mainTexture = DownloadManager.LoadTexture("images/monster/detail/pic_" + card.data.id.ToString("D7"), 1, true);
        charBigImage.gameObject.GetComponent<Renderer>().material = _bg;


        // show model
        if (!isMuse)
        {
            Transform model_parent = transform.Find("mod3d/model");

            // The prefab is loaded by name from Resources and given a DetailCharacter component.
            model_3d = Instantiate(Resources.Load("prefabs/char/" + card.data.prefab)) as GameObject;
            model_3d.AddComponent<DetailCharacter>();

            model_3d.transform.parent = transform.Find("mod3d/model");
            // Units with targetType 1 are placed 20 units up under mod3d/model; all others are
            // placed 10 units down.
            if (card.data.targetType == 1)
            {
                model_3d.transform.localPosition = Vector3.up * 20;
            }
            else
            {
                model_3d.transform.localPosition = Vector3.down * 10;
            }

            CharModelAttributes _attribute = model_3d.GetComponent<CharModelAttributes>();

            // The model's own detailShotScale is enlarged a further 1.5 times, and its rotation is
            // reset.
            model_3d.transform.localScale = Vector3.one * _attribute.detailShotScale * 1.5f;
            model_3d.transform.localEulerAngles = Vector3.zero;

            // The model starts hidden; FinishPopup shows it and Close hides it again.
            model_3d.SetActive(false);
        }
    }

    /// <summary>
    /// model_3d is null for muse units and before SetCard, hence the check.
    /// </summary>
    public override void FinishPopup()
    {
        base.FinishPopup();
        if (model_3d != null)
        {
            model_3d.SetActive(true);
        }
    }

    public void Cancel()
    {
        ret = 0;
        Close(string.Empty);
    }

    /// <summary>
    /// Hides the 3D model as the close starts, after base.Close.
    /// </summary>
    public override void Close(string x)
    {
        base.Close(x);
        if (model_3d != null)
        {
            model_3d.SetActive(false);
        }
    }

    /// <summary>
    /// OnClose receives ret before the dialog object is destroyed.
    /// </summary>
    public override void FinishClose()
    {
        if (OnClose != null)
        {
            OnClose(ret);
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Closes the character list through its static instance as well as this dialog, then hands the
    /// card's uniqueID, level and exp to MenuMain before loading the material selection screen.
    /// </summary>
    public void GoPowerup(string a)
    {
        if (DLGCharList.instance != null)
        {
            DLGCharList.instance.Close(string.Empty);
        }
        Close(string.Empty);

        MenuMain.inst.selectedEnhanceCharUniqueID = card.uniqueID;
        MenuMain.inst.selectedEnhanceCharLevel = card.level;
        MenuMain.inst.selectedEnhanceCharExp = card.exp;

        MenuMain.inst.LoadScreen("ScreenConfirmChooseMaterial");
    }

    /// <summary>
    /// Same closing steps as GoPowerup, but only the uniqueID is passed on to the evolve
    /// confirmation screen.
    /// </summary>
    public void GoEvolve(string a)
    {
        if (DLGCharList.instance != null)
        {
            DLGCharList.instance.Close(string.Empty);
        }
        Close(string.Empty);
        MenuMain.inst.selectedEvolveCharUniqueID = card.uniqueID;
        MenuMain.inst.LoadScreen("ScreenConfirmEvolve");
    }

    /// <summary>
    /// Opens a nested detail dialog for the linked unit, parented to this one's parent.
    /// </summary>
    public void GoLink(string a)
    {
        // Does nothing unless a card with data and a positive linked id is present.
        if (card != null && card.data != null && card.data.linked_char_id > 0)
        {
            Close(string.Empty);

            // A hidden holder object under the same parent receives the linked card's visuals. It
            // is destroyed when the nested dialog reports its close.
            GameObject hideCard = new GameObject("hideme");
            hideCard.transform.parent = transform.parent;

            CardManager _linkCard = new CardManager();
            // The linked card uses this card's level and zero exp.
            _linkCard.Init(card.data.linked_char_id, 0, card.level);
            // Zero uniqueID makes the linked dialog count as unowned, hiding its action
            // buttons.
            _linkCard.uniqueID = 0;

            // The card visuals are only built when Init resolved a valid id; -1 is the failure
            // value checked here.
            if (_linkCard.id != -1)
            {
                _linkCard.MakeAndShowCard(hideCard, 1f, "card_base");
            }
            // Pointing the linked data back at this unit makes the nested dialog's link button
            // return to the current unit.
            _linkCard.data.linked_char_id = card.data.id;

            hideCard.SetActive(false);

            // A fresh detail dialog is instantiated from Resources and placed beside this one. Its
            // card is preset, so its Init takes the card branch.
            GameObject _dlg = Instantiate(Resources.Load("gui/popup/DLGCharDetail")) as GameObject;
            if (_dlg != null)
            {
                _dlg.transform.parent = transform.parent;

                DLGCharDetail _detail = _dlg.GetComponent<DLGCharDetail>();
                if (_detail != null)
                {
                    _detail.OnClose = (x) =>
                    {
                        Destroy(hideCard);
                    };
                }
                _detail.card = _linkCard;
            }
        }
    }
}
