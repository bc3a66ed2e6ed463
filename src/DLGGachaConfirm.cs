/*
 * Summon confirmation that reads the pull count and gacha type from UIScreenGacha, shows the cost
 * and sends the gacha request. Type 1 pays with star tickets when ticketStar is set or with
 * crystals otherwise, and any other type pays with guild points. While the request is in flight,
 * isLoading blocks both new requests and closing. gachaGetOK clears the flag, loads the single or
 * ten-pull animation screen and closes.
 */
using UnityEngine;

public class DLGGachaConfirm : CommonPopup
{
	protected int ntimes = 1;

	public int gacha_type;

	protected string setrace = string.Empty;

	public shadowText pullnum;

	public shadowText price;

	public exSprite cicon;

	protected bool isLoading;

	public System.Action OnStartGacha;

	public int ticketStar;

	public GameObject timestext;

	public override void Init()
	{
		base.Init();
		ntimes = UIScreenGacha.ntimes;
		gacha_type = UIScreenGacha.type;
		if (LocalStrings.LANG > 0)
		{
			timestext.SetActive(false);
		}
		// Ticket cost texts appear only for ticketStar 5 or 6, which also hide the crystal icon.
		// Other type-1 pulls show 250 crystals for ten pulls or 25 otherwise.
		if (gacha_type == 1)
		{
			if (ticketStar == 5)
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_1time"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "1", "5" + LocalStrings.getText("STAR_TICKETS")) + "?");
				price.SetText("5" + LocalStrings.getText("STAR_TICKETS") + LocalStrings.getText("SHEET"));
				cicon.gameObject.SetActive(false);
			}
			else if (ticketStar == 6)
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_1time"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "1", "6" + LocalStrings.getText("STAR_TICKETS")) + "?");
				price.SetText("6" + LocalStrings.getText("STAR_TICKETS") + LocalStrings.getText("SHEET"));
				cicon.gameObject.SetActive(false);
			}
			else if (ntimes == 10)
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_10times"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "250", LocalStrings.getText("CRYSTAL")) + "?");
				price.SetText("250 " + LocalStrings.getText("INDIVIDUAL"));
			}
			else
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_1time"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "25", LocalStrings.getText("CRYSTAL")) + "?");
				price.SetText("25 " + LocalStrings.getText("INDIVIDUAL"));
			}
		}
		else
		{
			cicon.gameObject.SetActive(false);
			if (ntimes == 10)
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_10times"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "1000", "pt") + "?");
				price.SetText("1000pt");
			}
			else
			{
				pullnum.SetText(LocalStrings.getText("uiscreengacha_1time"));
				SetMessage(string.Format(LocalStrings.getText("DO_YOU_WANT_TO_SUMMON"), "100", "pt") + "?");
				price.SetText("100pt");
			}
		}
	}

	/// <summary>
	/// Close is ignored while isLoading is set, so the dialog stays open until the response handler
	/// clears the flag.
	/// </summary>
	public override void Close(string x)
	{
		if (!isLoading)
		{
			base.Close(x);
		}
	}

	public void RequestGacha()
	{
		if (!isLoading)
		{
			isLoading = true;
			DataRequest dataRequest = new DataRequest(DataRequest.REQUEST_NAME.GACHA);
			gachaRequestParam gachaRequestParam = new gachaRequestParam();
			gachaRequestParam.ty = gacha_type;
			gachaRequestParam.race = setrace;
			gachaRequestParam.n = ntimes;
			if (gacha_type == 1)
			{
				if (ticketStar > 0)
				{
					gachaRequestParam.payment = "ticket";
					gachaRequestParam.amount = 1;
				}
				else
				{
					gachaRequestParam.payment = "crystal";
					// Costs scale with the pull count and match the labels: ten crystal pulls cost
					// 25 * 10 = 250, and ten point pulls cost 100 * 10 = 1000. Ticket pulls send
					// amount 1 regardless of count.
					gachaRequestParam.amount = 25 * ntimes;
				}
			}
			else
			{
				gachaRequestParam.payment = "guild_point";
				gachaRequestParam.amount = ntimes * 100;
			}
			dataRequest.SetParam(gachaRequestParam);
			// A fresh gachaData object receives this response in place of any earlier one.
			DataMaster.instance.gachaData = new gachaDataObject();
			dataRequest.dataObject = DataMaster.instance.gachaData;
			DataControl.inst.StartRequest(dataRequest, base.gameObject, "gachaGetOK", null, null, true);
		}
	}

	public void gachaGetOK()
	{
		if (OnStartGacha != null)
		{
			OnStartGacha();
		}
		MenuMain.inst.Header.UpdateUser();
		// The animation screen is chosen from UIScreenGacha.ntimes: exactly 1 gives the
		// single-pull screen, and any other count gives the ten-pull one.
		if (UIScreenGacha.ntimes == 1)
		{
			MenuMain.inst.LoadScreen("ScreenGachaAnimate");
		}
		else
		{
			MenuMain.inst.LoadScreen("ScreenGachaAnimate10");
		}
		isLoading = false;
		Close(string.Empty);
	}
}
