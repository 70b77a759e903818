using UnityEngine;

/// <summary>
/// The box over a new cake in the cook book: OpenBox plays it, and it goes once played.
/// </summary>
[AddComponentMenu("TorroVex/UI/UICakeButton")]
public class UICakeButton : MonoBehaviour
{
	public Animation box;

	private bool opening = false;

	public void OpenBox ()
	{
		box.Play ();
		opening = true;
	}

	private void Update ()
	{
		if (opening && !box.isPlaying)
		{
			opening = false;
			box.gameObject.SetActive (false);
		}
	}
}
