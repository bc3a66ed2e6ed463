/*
 * A button that carries a friend ID as a public field.
 */
using UnityEngine;

public class UIFriendListPart : xUIButton {
	public int FriendID;
}
