using UnityEngine;

/// <summary>
/// A text label. Its colour and sorting order reach the renderer beside it on ApplyParameters;
/// nothing is drawn headless, so the text mesh that UpdateText rebuilds is not made.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UITextField")]
public class UITextField : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
	public int sortingOrder;

	public void ApplyParameters ()
	{
		Renderer r = GetComponent<Renderer> ();
		if (r != null)
		{
			r.sortingOrder = sortingOrder;
			r.material.SetColor ("_Color", color);
		}
		UpdateText ();
	}

	public void UpdateText ()
	{
	}
}
