using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A centred row of page dots made from a template; the selected one shows selectedSprite.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIPageIndicators")]
public class UIPageIndicators : MonoBehaviour
{
	private const float Spacing = 0.3f;

	/// <summary>A dot with a SpriteRenderer, copied once per page.</summary>
	public GameObject indicator;
	public Sprite normalSprite;
	public Sprite selectedSprite;

	private readonly List<GameObject> indicators = new List<GameObject> ();

	public void InitIndicators (int count)
	{
		foreach (GameObject go in indicators)
		{
			Destroy (go);
		}
		indicators.Clear ();
		for (int i = 0; i < count; ++i)
		{
			GameObject go = (GameObject)Instantiate (indicator);
			go.transform.parent = transform;
			go.transform.localPosition = new Vector3 ((i - (count - 1) * 0.5f) * Spacing, 0f, 0f);
			go.SetActive (true);
			indicators.Add (go);
		}
	}

	public void SetSelected (int index)
	{
		for (int i = 0; i < indicators.Count; ++i)
		{
			indicators[i].GetComponent<SpriteRenderer> ().sprite = i == index ? selectedSprite : normalSprite;
		}
	}
}
