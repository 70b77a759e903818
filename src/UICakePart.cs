using UnityEngine;

/// <summary>
/// A piece of a cake: a tap on it in the cook lab gives it its next colour; a decoration is laid on
/// the cake by dragging it there.
/// </summary>
[AddComponentMenu("TorroVex/UI/UICakePart")]
public class UICakePart : MonoBehaviour
{
	public enum Type
	{
		Frosting,
		Ball1,
		Ball2,
		Paper,
		Plate,
		Cup,
		Decoration
	}

	public Type type;
	public Color[] colors;
	[System.NonSerialized]
	public int colorIndex;

	public void SetColor (int index)
	{
		colorIndex = index;
		GetComponent<SpriteRenderer> ().color = colors[index];
	}

	public void NextColor ()
	{
		SetColor ((colorIndex + 1) % colors.Length);
	}

	public bool Contains (Vector3 worldPos)
	{
		return collider2D.OverlapPoint (worldPos);
	}
}
