/*
 * When the Player-tagged collider enters this trigger, it pushes the new-record popup, starts that
 * popup's animation, animates the in-game page's anchors out, and plays the matching UI sound and
 * track effect.
 */
using UnityEngine;

namespace TorroVex
{
	[AddComponentMenu("TorroVex/Misc/StrawberryBestMeters")]
	public class StrawberryBestMeters : MonoBehaviour
	{
		private void OnTriggerEnter(Collider collider)
		{
			if(collider.gameObject.CompareTag("Player"))
			{
				UIManager uiManager = UIManager.Instance;

				uiManager.PushPopup("NotifyNewRecord");
				// FrontPopup is read right after PushPopup, so it is the popup just pushed.
				uiManager.FrontPopup.gameObject.GetComponent<UINotifyNewRecord>().StartAnimation();
				uiManager.ActivePage.GetComponent<UIIngamePage>().StartAnchorsAnimationOut();
				UIRoot.Instance.transform.GetComponent<StrawberryInterfaceSounds>().PlayBestMeters();
				StrawberryTrack.Instance.PlayBestMetersFx();
			}
		}
	}
}
