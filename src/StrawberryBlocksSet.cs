using UnityEngine;
using DALTETEC.Neverending;
using TorroVex;

[AddComponentMenu("TorroVex/Neverending/StrawberryBlocksSet")]
public class StrawberryBlocksSet : NeverendingBlocksSet<StrawberryWorld, StrawberryEnv, StrawberryBlockData>
{
	/// <summary>
	/// Prototype pushed, one tutorial configuration after the other, while the tutorial is built.
	/// </summary>
	public StrawberryBlock tutorialBlock;

	public StrawberryBlock GetTutorialBlock ()
	{
		return tutorialBlock;
	}
}
