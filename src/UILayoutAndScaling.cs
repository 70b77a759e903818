using UnityEngine;

/// <summary>
/// Keeps its object's authored scale times UIManager.GetScaling of its scaling type, each frame
/// while enabled.
/// </summary>
[AddComponentMenu("DALTETEC/UI/UILayoutAndScaling")]
public class UILayoutAndScaling : MonoBehaviour
{
	public enum ScalingType
	{
		Balance,
		Stretch,
		Banners,
		Both,
		ResolutionIndependentScaleScreenMinXY
	}

	public ScalingType scaling = ScalingType.Balance;

	private Vector3 authoredScale;

	private void Awake ()
	{
		authoredScale = transform.localScale;
	}

	private void LateUpdate ()
	{
		transform.localScale = Vector3.Scale (authoredScale, UIManager.Instance.GetScaling (scaling));
	}
}
