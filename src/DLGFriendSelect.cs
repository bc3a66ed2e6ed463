/*
 * Friend picker that passes the parsed friend id, or -1 on cancel, to OnClose instead of ret, then
 * destroys itself.
 */
using UnityEngine;

public class DLGFriendSelect : CommonPopup
{
	private int selectedFriend = -1;

	public void PickFriend(string friendID)
	{
		selectedFriend = int.Parse(friendID);
		Close(string.Empty);
	}

	public override void FinishClose()
	{
		if (OnClose != null)
		{
			OnClose(selectedFriend);
		}
		Object.Destroy(base.gameObject);
	}

	public void Cancel()
	{
		selectedFriend = -1;
		Close(string.Empty);
	}
}
