using UnityEngine;

/// <summary>
/// Marks a page root under the UIManager; the page's own scripts beside it get OnShow (UIPage)
/// and OnHide (UIPage) from the manager.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UIPage")]
public class UIPage : MonoBehaviour
{
}
