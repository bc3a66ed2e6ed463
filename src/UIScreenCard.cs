/*
 * Base screen that builds a large card display. MakBigCard takes the card set up by a subclass,
 * finds the named sprites under the given transform and gives each renderer its own copy of its
 * shared material carrying a downloaded texture: portrait, element background, element icon, race
 * icon and border. It then fills the seven rarity star sprites and lets SetRarityStars show and
 * centre as many as the rarity's description says.
 */
using UnityEngine;

public class UIScreenCard : UIScreen
{
	protected CardManager card;
	protected exSprite charBigImage;
	protected exSprite charBigImageFlash;
	protected exSprite element_icon;
	protected exSprite race_icon;
	protected exSprite card_border;
	protected GameObject bgimage;
	protected Material bgimageMaterial;

	public exSprite[] rarity_stars;
	protected Color flashCol;

	/// <summary>
	/// The card field must be set with its data before this runs. The children charBigImage,
	/// element_icon, race_icon, card_border and rarity/star1 to star7 must exist, while
	/// charBigImageFlash is optional.
	/// </summary>
	protected void MakBigCard (Transform base_pic_t)
	{	
		bgimage = base_pic_t.gameObject;
		
		charBigImage = base_pic_t.Find ("charBigImage").GetComponent<exSprite> ();
		Transform charBigImageFlash_T = base_pic_t.Find ("charBigImageFlash");
		if (charBigImageFlash_T != null) {
			charBigImageFlash = charBigImageFlash_T.GetComponent<exSprite> ();
		}
		element_icon = base_pic_t.Find ("element_icon").GetComponent<exSprite> ();
		race_icon = base_pic_t.Find ("race_icon").GetComponent<exSprite> ();
		card_border = base_pic_t.Find ("card_border").GetComponent<exSprite> ();
		
		//IL2CPP Patch
		Material bigCurMat = new Material (charBigImage.gameObject.GetComponent<Renderer> ().sharedMaterial);
		
		// The card id is padded to seven digits, so id 123 gives "pic_0000123". The texture goes
		// on a new Material copied from sharedMaterial, so only this renderer changes and other
		// objects that share the material keep theirs.
		bigCurMat.mainTexture = DownloadManager.LoadTexture ("images/monster/detail/pic_" + card.id.ToString ("D7"), 1);
		charBigImage.gameObject.GetComponent<Renderer> ().material = bigCurMat;
	
		if (charBigImageFlash != null) {
			// The flash overlay uses the same portrait but starts fully transparent white, so it
			// stays invisible until its color is changed.
			flashCol = new Color (1, 1, 1, 0);
			//IL2CPP Patch
			Material bigFlashMat = new Material (charBigImageFlash.gameObject.GetComponent<Renderer> ().sharedMaterial);
			
			
			bigFlashMat.mainTexture = DownloadManager.LoadTexture ("images/monster/detail/pic_" + card.id.ToString ("D7"), 1);
			charBigImageFlash.gameObject.GetComponent<Renderer> ().material = bigFlashMat;
	
			charBigImageFlash.color = flashCol;
			charBigImageFlash.Commit ();
		}
		
		int element = card.data.element;
		elementDataObject e = DataMaster.instance.systemData.GetElementDataByID (element);
		
		//IL2CPP Patch
		bgimageMaterial = new Material (bgimage.GetComponent<Renderer> ().sharedMaterial);
		
		
		// The background, element icon and border are all keyed by element_id from the element
		// data that matches the card's element.
		bgimageMaterial.mainTexture = DownloadManager.LoadTexture ("images/elembg/element_bg_" + e.element_id, 1);
		bgimage.GetComponent<Renderer> ().material = bgimageMaterial;
		
		//IL2CPP Patch
		Material elemCurMat = new Material (element_icon.GetComponent<Renderer> ().sharedMaterial);
		
		elemCurMat.mainTexture = DownloadManager.LoadTexture ("images/element/elem_" + e.element_id, 1);
		element_icon.GetComponent<Renderer> ().material = elemCurMat;
		
		//IL2CPP Patch
		Material raceCurMat = new Material (race_icon.GetComponent<Renderer> ().sharedMaterial);
		
		raceCurMat.mainTexture = DownloadManager.LoadTexture ("images/race/race_" + card.data.race, 1);
		race_icon.GetComponent<Renderer> ().material = raceCurMat;
		
		//IL2CPP Patch
		Material borderCurMat = new Material (card_border.GetComponent<Renderer> ().sharedMaterial);
		
		borderCurMat.mainTexture = DownloadManager.LoadTexture ("images/elembg/element_bd_" + e.element_id, 1);
		card_border.GetComponent<Renderer> ().material = borderCurMat;
		
		rarityDataObject rDat = DataMaster.instance.systemData.GetRarityObjectByID (card.data.rarity);
		int starCount = 1;
		// The star count is the rarity's rdesc text parsed as an integer.
		int.TryParse (rDat.rdesc, out starCount);
		// The array is replaced with the seven star sprites found by name, so any assignment made
		// before is overwritten.
		rarity_stars = new exSprite[7];
		for (int n = 1; n <= 7; n++) {
			rarity_stars [n - 1] = base_pic_t.Find ("rarity/star" + n.ToString ()).GetComponent<exSprite> ();
		}
		SetRarityStars (starCount);
	}

	/// <summary>
	/// Centres nStars stars at 50-unit spacing. For 4 stars, x = -(2*50)+25 = -75, giving positions
	/// -75, -25, 25, 75. For 3 stars, x = -50, giving -50, 0, 50. One star sits at 0. nStars must
	/// not exceed the array length.
	/// </summary>
	protected void SetRarityStars (int nStars)
	{
		float x = 0;
		if(nStars > 1) {
			if (nStars % 2 == 0) {
				x = -(nStars / 2 * 50) + 25;
			} else {
				x = -((nStars - 1) / 2 * 50);
			}
		}
		for (int i = 0; i < nStars; i++) {
			rarity_stars[i].gameObject.SetActive (true);
			rarity_stars[i].transform.localPosition = new Vector3 (x + (i * 50),0f,0f);
		}
		
		// Any stars beyond the count are hidden, so a lower rarity never shows stars left over
		// from before.
		for (int i = nStars; i < rarity_stars.Length; i++) {
			rarity_stars[i].gameObject.SetActive (false);
		}
	}
}
