using DALTETEC.Core;
using UnityEngine;

/// <summary>
/// Marks a popup root under the UIManager; the popup's own scripts beside it get OnEnter (UIPopup)
/// when pushed, OnShow (UIPopup) whenever it comes to the front and OnHide (UIPopup) when covered or removed.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIPopup")]
public class UIPopup : MonoBehaviour
{
	/// <summary>The game's clock stops while this popup is in the stack.</summary>
	public bool pauseGame;
	/// <summary>Fired with this popup whenever it comes to the front.</summary>
	public Signal onShow = Signal.Create<UIPopup> ();
	/// <summary>Fired with this popup when it leaves the stack.</summary>
	public Signal onRemoveFromStack = Signal.Create<UIPopup> ();
}
