/*
 * Slides a catapult panel up and down over ANIM_TIME seconds and shows the remaining shot count
 * and a level-based image on its open button. Init records the resting height and parks the panel
 * 400 units lower, so it must run before Open. Open and Close only start a tween; Update moves the
 * panel and, when the tween ends, toggles the pull start object, the panel itself and the open
 * button.
 */
using UnityEngine;

public class CatapultUI : MonoBehaviour 
{
	private float ANIM_TIME = 0.3f;

	public FillPctButton OpenButton;
	public xUIPullSpring pullSpring;
	public string imagesrc = string.Empty;
	public GameObject pullStart;
	public shadowText numshot;
	public xUISlider arm_slider;

	private int cur_shot;
	private int total_shot;
	private bool isOpen = false;
	private bool isAnim = false;

	private float anim_up_time = 0;
	private float anim_down_time = 0;
	private float upY;
	private float downY;
	private float posX;
	private float posZ;

	private bool uiEnabled = true;

	void Start()
	{
	}

	public void Init()
	{
		cur_shot = 0;

		upY = this.transform.localPosition.y;
		downY = upY - 400f;
		// The margin is added to the current position, so a second Init call shifts the panel
		// again.
		posX = this.transform.localPosition.x + BaseMain.MarginAdd;
		posZ = this.transform.localPosition.z;

		this.transform.localPosition = new Vector3(posX, downY, posZ);
	}

	public void EnableArm(bool en)
	{
	}

	public void SetShotCount(int scount, int level)
	{
		total_shot = scount;
		if( numshot != null )
		{
			numshot.SetText(total_shot.ToString());//display number of powerups to heros player has
		}
		//display image for each hero at top corner of cannon
		Texture imgSrc = DownloadManager.LoadTexture(imagesrc + level, 1, false);

		// The shared material is copied so the new texture changes only this button's renderer.
		Material tempmat = new Material(OpenButton.GetComponent<Renderer>().sharedMaterial);
		tempmat.mainTexture = imgSrc;
		OpenButton.GetComponent<Renderer>().material = tempmat;
		OpenButton.ResetTexture(imgSrc);
	}

	public void UseShot()
	{
		// There is no lower bound: using a shot at zero makes the shown count -1.
		total_shot -= 1;
		if( numshot != null )
		{
			numshot.SetText(total_shot.ToString());
		}
		cur_shot++;
	}

	public void Open()
	{
		// Ignored while a tween runs or when the panel is already open, so repeated taps cannot
		// restart the animation.
		if (!isOpen && !isAnim)
		{
			anim_up_time = ANIM_TIME;
			isOpen = true;
			isAnim = true;
			this.gameObject.SetActive(true);
			OpenButton.SetActive(false);
			pullStart.SetActive(false);
		}
	}

	public void Close()
	{
		if (isOpen && !isAnim)
		{
			pullStart.SetActive(false);
			anim_down_time = ANIM_TIME;
			isOpen = false;
			isAnim = true;
		}
	}

	public void SetEnabled(bool enab)
	{
		uiEnabled = enab;
		if (enab)
		{
			OpenButton.SetActive(true);
		}
		else 
		{
			OpenButton.SetActive(false);
		}
	}

	void Update()
	{
		float dt = Time.deltaTime;
		if (anim_up_time > 0)
		{
			// pct rises from 0 to 1 as the timer drains; with 0.15 s left of 0.3, pct is 0.5, the
			// midpoint of the eased curve.
			float pct = Mathf.Clamp01((ANIM_TIME - anim_up_time) / ANIM_TIME);
			this.transform.localPosition = new Vector3(posX, TweenFunc.easeOutCirc(downY, upY, pct), posZ);
			anim_up_time -= dt;
			
			if (anim_up_time <= 0)
			{
				anim_up_time = 0;
				isAnim = false;
				pullStart.SetActive(true);
			}
		}
		if (anim_down_time > 0)
		{
			float pct = Mathf.Clamp01((ANIM_TIME - anim_down_time) / ANIM_TIME);
			this.transform.localPosition = new Vector3(posX, TweenFunc.easeOutCirc(upY, downY, pct), posZ);
			anim_down_time -= dt;
			if (anim_down_time <= 0)
			{
				anim_down_time = 0;
				isAnim = false;
				this.gameObject.SetActive(false);
				// After closing, the button reappears only if SetEnabled has not turned the UI
				// off.
				if (uiEnabled)
				{
					OpenButton.SetActive(true);
				}
			}
		}
	}
}
