using UnityEngine;
using DALTETEC.Neverending;
using TorroVex;

[AddComponentMenu("TorroVex/Neverending/StrawberryBlockData")]
public class StrawberryBlockData : NeverendingBlockData<StrawberryEnv>
{
	/// <summary>
	/// Configuration pushed at each step of the tutorial.
	/// </summary>
	public int[] tutorialLayers;

	public int GetTutorialLayerIndex (int step)
	{
		return tutorialLayers[step];
	}

	public int GetTutorialLayersCount ()
	{
		return tutorialLayers.Length;
	}
}
