/*
 * Both message handlers spawn the same pooled FxDoubleBonus effect at this object's position, so
 * doubling and popping show the same burst here.
 */
using UnityEngine;
using TorroVex;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusFx")]
public class StrawberryBonusFx : MonoBehaviour
{
  private void StartDoubling ()
  {
    StrawberryPoolObject fx = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.FxDoubleBonus);
    fx.transform.position = transform.position;
  }

  private void StartPopping ()
  {
    StrawberryPoolObject fx = (StrawberryPoolObject) StrawberryTrack.Instance.Instantiate(StrawberryObjects.FxDoubleBonus);
    fx.transform.position = transform.position;
  }
}
