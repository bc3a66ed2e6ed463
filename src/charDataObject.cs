using System.Collections.Generic;

/// <summary>
/// The character master data that ALL_DATA carries under "char". The index of a card is its place
/// in cardData, which the battle code uses to cache models.
/// </summary>
public class charDataObject : DataObject
{
	public List<charCardDataObject> cardData;

	public charDataObject()
	{
	}

	public override void Init()
	{
		cardData = new List<charCardDataObject>();
	}

	public override void Process(DataResponse response)
	{
		ProcessObject(response.data);
	}

	/// <summary>
	/// {cardData: [card]}; the list is replaced when sent.
	/// </summary>
	public override void ProcessObject(object obj)
	{
		Dictionary<string, object> d = obj as Dictionary<string, object>;
		if (d == null || !d.ContainsKey("cardData"))
			return;

		cardData = new List<charCardDataObject>();
		List<object> l = d["cardData"] as List<object>;
		if (l != null)
		{
			for (int i = 0; i < l.Count; i++)
			{
				charCardDataObject c = new charCardDataObject();
				c.ProcessObject(l[i]);
				cardData.Add(c);
			}
		}
	}

	/// <summary>
	/// The first card with this id, or null.
	/// </summary>
	public charCardDataObject GetCardDataByID(int id)
	{
		for (int i = 0; i < cardData.Count; i++)
		{
			if (cardData[i].id == id)
				return cardData[i];
		}
		return null;
	}

	/// <summary>
	/// The card at this index, or null when the index is outside the list.
	/// </summary>
	public charCardDataObject GetCardDataByIndex(int index)
	{
		if (index < 0 || index >= cardData.Count)
			return null;
		return cardData[index];
	}

	/// <summary>
	/// The index of the card with this id, or -1.
	/// </summary>
	public int GetCharIndex(int id)
	{
		for (int i = 0; i < cardData.Count; i++)
		{
			if (cardData[i].id == id)
				return i;
		}
		return -1;
	}

	public string GetCharPrefabByIndex(int index)
	{
		charCardDataObject c = GetCardDataByIndex(index);
		return (c != null) ? c.prefab : null;
	}
}
