/*
 * Forwards animation-clip events to the interface sound component on the UI root object, which
 * plays a berry pop or a title swish.
 */
using UnityEngine;

// Receives misc events from animation clips

public class StrawberryAnimEvents : MonoBehaviour
{
    private void BerryPopEvent()
    {
        UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayPopBerry();
    }
    private void SwishTitleEvent()
    {
        UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlaySwishTitle();
    }
}
