using UnityEngine;

/// <summary>
/// On the game camera: the dust particles of the environments, one system per dust type. StrawberryCamera
/// starts the environment's dust at the start of a run, with the camera at its running view.
/// </summary>
[AddComponentMenu("TorroVex/CameraDustEffect")]
public class CameraDustEffect : MonoBehaviour
{
	/// <summary>Indexed by an environment's dust type; a type out of range has no dust.</summary>
	public ParticleSystem[] dusts = new ParticleSystem[0];

	public void PlayDust (int dustType)
	{
		StopAnyDust ();
		if (dustType >= 0 && dustType < dusts.Length)
		{
			dusts[dustType].Play ();
		}
	}

	public void StopAnyDust ()
	{
		foreach (ParticleSystem dust in dusts)
		{
			dust.Stop ();
		}
	}
}
