/*
 * Fills a scrolling help popup with the entries of one help category, chosen by helpCategoryIndex.
 * Each entry's box is stacked below the one before, and its height grows to fit the wrapped body
 * text. A filler object is then added under the last box, and the scroll is recalculated.
 */
using UnityEngine;
using System.Collections.Generic;

public class DLGHelpInfo : CommonPopup
{
	public xUIScroll HelpList;
	public shadowText TitleText;
	public int helpCategoryIndex;

	public override void Init()
	{
		base.Init();

		List<helpCategoryDataObject> cat = DataMaster.instance.helpData.helpItems;

		// helpCategoryIndex must be set and in range before Init runs, or this indexing throws.
		helpCategoryDataObject item = cat [helpCategoryIndex];

		TitleText.SetText (item.title);

		List<helpInfoDataObject> info = item.infoItems;

		HelpList.ClearCanvasData ();
		
		float y = -20f;

		for (int i = 0; i < info.Count; i ++){
			float boxHeight = 140f;

			GameObject HelpItem = Instantiate(Resources.Load("prefabs/util/help_list_base")) as GameObject;
			HelpItem.transform.parent = HelpList.canvas.transform;
			HelpItem.transform.localScale = Vector3.one;
			HelpItem.transform.localPosition = new Vector3(0,y,-3);

			TextMesh title = HelpItem.transform.Find("title").GetComponent<TextMesh>();
			if (title != null) {
				title.text = info[i].title;
			}

			TextMesh body = HelpItem.transform.Find("body").GetComponent<TextMesh>();
			if (body != null) {
				body.text = xUtil.ResolveTextSize(info[i].body, 35, 999, false, true, false);
				//count number of lines
				boxHeight += 29*(xUtil.CountLines(body.text)-1);
			}

			exSpriteBorder bg = HelpItem.GetComponent<exSpriteBorder>();
			bg.height = boxHeight;
			bg.Commit();

			y-= boxHeight+10;
		}

		GameObject blank = Instantiate(Resources.Load("prefabs/util/blank_fill")) as GameObject;
		blank.transform.parent = HelpList.canvas.transform;
		// y already points below the last box, so the filler sits 5 units past that spot.
		blank.transform.localPosition = new Vector3(0,y-5,-5);
		blank.transform.localScale = Vector3.one;

		HelpList.Calc ();
	}
}
