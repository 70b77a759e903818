using UnityEngine;

/// <summary>
/// The decorations laid under this object (UIStickerDecoration children). While enabled it is in the
/// UIDecorationsManager's list, which has it refresh them after each frame's updates.
/// </summary>
public class UIDecorationPool : IntrusiveListNode<UIDecorationPool>
{
	/// <summary>Each placed decoration takes the sorting order of its entry in the placed list.</summary>
	public void UpdateDecorations ()
	{
		foreach (UIStickerDecoration decoration in GetComponentsInChildren<UIStickerDecoration> ())
		{
			if (decoration.PlacedIndex > -1)
			{
				decoration.SetSortingOderOffset (decoration.decoration.GetSortingOrderOffset (decoration.PlacedIndex));
			}
		}
	}

	void OnEnable ()
	{
		UIDecorationsManager.Instance.AddDecorations (this);
	}

	void OnDisable ()
	{
		if (UIDecorationsManager.Instance != null)
		{
			UIDecorationsManager.Instance.RemoveDecorations (this);
		}
	}
}
