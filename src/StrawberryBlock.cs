using System;
using UnityEngine;
using DALTETEC.Neverending;
using TorroVex;

/// <summary>
/// A block whose objects (StrawberryBlockObject) are grouped in the layers of its data. A
/// configuration shows its layers, except the "AirBonuses" layer, which only ShowAirBonuses shows.
/// </summary>
[AddComponentMenu("TorroVex/Neverending/StrawberryBlock")]
public class StrawberryBlock : NeverendingBlock<StrawberryWorld, StrawberryEnv, StrawberryBlockData>
{
	protected StrawberryBlockObject[] objects;
	protected StrawberryBonus[] bonuses;
	protected int airLayer;
	protected bool airBonusesShown;

	public StrawberryBonus[] GetBonuses ()
	{
		return bonuses;
	}

	public bool HasAirBonuses ()
	{
		return airBonusesShown;
	}

	public void ShowAirBonuses ()
	{
		if (airBonusesShown)
		{
			return;
		}
		airBonusesShown = true;
		foreach (StrawberryBlockObject blockObject in objects)
		{
			if (blockObject.blockLayer == airLayer)
			{
				blockObject.gameObject.SetActive (true);
			}
		}
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy && bonus.IsAirBonus ())
			{
				bonus.AfterSetupBlockNode (configuration);
			}
		}
	}

	public void HideBonuses ()
	{
		foreach (StrawberryBonus bonus in bonuses)
		{
			bonus.gameObject.SetActive (false);
		}
	}

	protected internal override void SetupBlock (StrawberryEnv environment, float beginTrackPosition, int configuration)
	{
		if (null == objects)
		{
			objects = GetComponentsInChildren<StrawberryBlockObject> (true);
			bonuses = GetComponentsInChildren<StrawberryBonus> (true);
			airLayer = Array.IndexOf (data.layers, "AirBonuses");
		}
		airBonusesShown = false;
		// Bonuses taken or moved in an earlier use of this block come back first; the layers then
		// decide what shows.
		foreach (StrawberryBonus bonus in bonuses)
		{
			bonus.ResetBonus ();
		}
		int layers = data.configurations[configuration].layers;
		foreach (StrawberryBlockObject blockObject in objects)
		{
			blockObject.gameObject.SetActive (blockObject.blockLayer != airLayer && 0 != (layers & (1 << blockObject.blockLayer)));
		}
		base.SetupBlock (environment, beginTrackPosition, configuration);
		foreach (StrawberryBonus bonus in bonuses)
		{
			if (bonus.gameObject.activeInHierarchy)
			{
				bonus.AfterSetupBlockNode (configuration);
			}
		}
	}
}
