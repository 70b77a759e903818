/*
 * Plays bonus clips on an AudioSource added in Awake, reacting to the same StartGoingUp,
 * StartDoubling and StartPopping messages as the visual on its object. Every sound goes through
 * SoundsManager.PlaySource instead of being played on the source directly.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/Bonuses/StrawberryBonusSounds")]
public class StrawberryBonusSounds : MonoBehaviour
{
  public AudioClip scoreBonus;
  public AudioClip scoreBonusDouble;
  public AudioClip bonusX2;
  public AudioClip popDoubling;
  public AudioClip scoreCoin;
  public AudioClip stickerPack;
  protected AudioSource bonusSource;
  
  private void StartGoingUp (StrawberryBonus.Type bonusType)
  {
    PlayScoreBonusSound(bonusType);
  }
  
  private void StartDoubling ()
  {
    PlayDoublingSound();
  }

  private void StartPopping ()
  {
    PlayDoublingSound();
  }

  /// <summary>
  /// Only the clip changes per type; the source's settings are those set in Awake.
  /// </summary>
  private void PlayScoreBonusSound (StrawberryBonus.Type bonusType)
  {
    switch (bonusType)
    {
      case StrawberryBonus.Type.DoubleFruits:
      case StrawberryBonus.Type.Butterfly:
        bonusSource.clip = bonusX2;
        break;
      //get score bonus clip depending if doubled or not
      case StrawberryBonus.Type.Fruit:
        // The doubled state comes from the StrawberryBonusGfx on the same object, so a doubled
        // fruit gets its own clip.
        if (gameObject.GetComponent<StrawberryBonusGfx>().IsDoubled())
          bonusSource.clip = scoreBonusDouble;
        else
          bonusSource.clip = scoreBonus;
        break;
      //coin clip
      case StrawberryBonus.Type.Coin:
        bonusSource.clip = scoreCoin;
        break;
      //sticker pack clip
      case StrawberryBonus.Type.StickerPack:
        bonusSource.clip = stickerPack;
        break;
    }

    SoundsManager.Instance.PlaySource(bonusSource);
  }

  private void PlayDoublingSound ()
  {
    bonusSource.clip = popDoubling;
    SoundsManager.Instance.PlaySource(bonusSource);
  }

  private void Awake ()
  {
    // The source is added at runtime, so the prefab needs no AudioSource; it is set up not to loop
    // or play on awake.
    bonusSource = gameObject.AddComponent<AudioSource>();
    bonusSource.volume = 1.0f;
    bonusSource.loop = false;
    bonusSource.playOnAwake = false;
  }
}
