using UnityEngine;

/// <summary>
/// Follows the first finger on the screen for the camera scripts: doStartTouch, doMovedTouch and
/// doEndTouch with the screen position. deltaTouch is the finger's move in the last frame; after
/// the finger is lifted it fades out, so the camera glides to a stop.
/// </summary>
public class xTouchable : MonoBehaviour
{
	const float GLIDE_DECAY = 0.9f;

	public Vector2 deltaTouch;

	protected bool isTouching;
	protected int touchFinger = -1;
	protected Vector2 lastTouch;

	protected virtual void Update()
	{
		bool seen = false;
		for (int i = 0; i < Input.touchCount; i++) {
			Touch t = Input.GetTouch(i);
			if (isTouching && t.fingerId != touchFinger) {
				continue;
			}
			seen = true;
			if (!isTouching) {
				touchFinger = t.fingerId;
				doStartTouch(t.position);
			}
			if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) {
				if (t.position != lastTouch) {
					doMovedTouch(t.position);
				}
				doEndTouch(t.position);
			} else if (t.position != lastTouch) {
				doMovedTouch(t.position);
			} else {
				deltaTouch = Vector2.zero;
			}
			break;
		}
		if (isTouching && !seen) {
			doEndTouch(lastTouch);
		}
		if (!isTouching && deltaTouch != Vector2.zero) {
			deltaTouch *= GLIDE_DECAY;
			if (deltaTouch.magnitude < 0.1f) {
				deltaTouch = Vector2.zero;
			}
		}
	}

	protected virtual void doStartTouch(Vector2 touch)
	{
		isTouching = true;
		lastTouch = touch;
		deltaTouch = Vector2.zero;
	}

	protected virtual void doMovedTouch(Vector2 touch)
	{
		deltaTouch = touch - lastTouch;
		lastTouch = touch;
	}

	protected virtual void doEndTouch(Vector2 touch)
	{
		isTouching = false;
		touchFinger = -1;
	}
}
