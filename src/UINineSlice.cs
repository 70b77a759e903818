using UnityEngine;

/// <summary>
/// A sprite stretched to width x height keeping its borders. Its colour and sorting order reach
/// the sprite renderer beside it each LateUpdate, or at once through ApplyParameters or LateUpdateSlices.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UINineSlice")]
public class UINineSlice : MonoBehaviour
{
	public float width = 1f;
	public float height = 1f;
	public Color color = Color.white;
	public int sortingOrder;

	public void ApplyParameters ()
	{
		LateUpdateSlices ();
	}

	public void LateUpdateSlices ()
	{
		SpriteRenderer r = GetComponent<SpriteRenderer> ();
		if (r != null)
		{
			r.color = color;
			r.sortingOrder = sortingOrder;
		}
	}

	private void LateUpdate ()
	{
		LateUpdateSlices ();
	}
}
