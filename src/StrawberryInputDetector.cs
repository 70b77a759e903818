using UnityEngine;

/// <summary>
/// On the player: turns swipes (touches) and the arrow keys into OnInputLeft/Right/Up/Down messages
/// to its GameObject. A touch counts once, as soon as it has travelled swipeLength inches; its main
/// axis gives the direction.
/// </summary>
[AddComponentMenu("TorroVex/Player/StrawberryInputDetector")]
public class StrawberryInputDetector : MonoBehaviour
{
	public float swipeLength = 0.2f;

	protected int swipeFingerId = -1;
	protected Vector2 swipeStartPos;

	protected void SendSwipe (Vector2 delta)
	{
		if (Mathf.Abs (delta.x) > Mathf.Abs (delta.y))
		{
			gameObject.SendMessage (delta.x < 0.0f ? "OnInputLeft" : "OnInputRight");
		}
		else
		{
			gameObject.SendMessage (delta.y > 0.0f ? "OnInputUp" : "OnInputDown");
		}
	}

	private void Update ()
	{
		if (Input.GetKeyDown (KeyCode.LeftArrow))
		{
			gameObject.SendMessage ("OnInputLeft");
		}
		if (Input.GetKeyDown (KeyCode.RightArrow))
		{
			gameObject.SendMessage ("OnInputRight");
		}
		if (Input.GetKeyDown (KeyCode.UpArrow))
		{
			gameObject.SendMessage ("OnInputUp");
		}
		if (Input.GetKeyDown (KeyCode.DownArrow))
		{
			gameObject.SendMessage ("OnInputDown");
		}

		float minLength = swipeLength * UIManager.screenDpi;
		for (int i = 0, n = Input.touchCount; i < n; ++i)
		{
			Touch touch = Input.GetTouch (i);
			if (TouchPhase.Began == touch.phase)
			{
				if (swipeFingerId < 0)
				{
					swipeFingerId = touch.fingerId;
					swipeStartPos = touch.position;
				}
				continue;
			}
			if (touch.fingerId != swipeFingerId)
			{
				continue;
			}
			Vector2 delta = touch.position - swipeStartPos;
			if (TouchPhase.Canceled != touch.phase && delta.sqrMagnitude >= minLength * minLength && delta.sqrMagnitude > 0.0f)
			{
				swipeFingerId = -1;
				SendSwipe (delta);
			}
			else if (TouchPhase.Ended == touch.phase || TouchPhase.Canceled == touch.phase)
			{
				swipeFingerId = -1;
			}
		}
	}
}
