using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A boost's row in the shop's boosts scroller: its name, description, level and the price of the next
/// level (red while the coins are short), and a button that upgrades it with the player's coins.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIBoostObject")]
public class UIBoostObject : MonoBehaviour
{
	public UITextField tfName;
	public UITextField tfDescription;
	public UITextField tfLevel;
	public UITextField tfPrice;
	public UIButton upgradeButton;

	protected StrawberryBoostsManager.BoostData boost;
	/// <summary>Every row of the scroller: after an upgrade they all show their price against the coins left.</summary>
	protected List<UIBoostObject> rows;

	public void InitBoostUI (StrawberryBoostsManager.BoostData boostData, List<UIBoostObject> boostRows)
	{
		boost = boostData;
		rows = boostRows;
		tfName.text = boost.GetLocaleName ();
		tfDescription.text = boost.GetDescription ();
		upgradeButton.onReleaseEvent.AddTarget (gameObject, "Signal_OnUpgradeRelease");
		UpdateUI ();
	}

	protected void UpdateUI ()
	{
		bool upgradable = boost.IsUpgradable ();
		tfLevel.text = boost.GetLevel ().ToString ();
		tfPrice.gameObject.SetActive (upgradable);
		if (upgradable)
		{
			tfPrice.text = boost.GetCurrentPrice ().ToString ();
			tfPrice.color = boost.GetCurrentPrice () <= StrawberryPersistentData.Instance.GetTotalCoins () ? Color.white : new Color (1.0f, 0.0f, 0.0f);
		}
		upgradeButton.State = upgradable ? UIButton.StateType.Enabled : UIButton.StateType.Disabled;
	}

	private void Signal_OnUpgradeRelease (UIButton button)
	{
		StrawberryInterfaceSounds sounds = Manager<UIRoot>.Get ().GetComponent<StrawberryInterfaceSounds> ();
		int coins = StrawberryPersistentData.Instance.GetTotalCoins ();
		if (!boost.IsUpgradable () || coins < boost.GetCurrentPrice ())
		{
			sounds.PlayClick ();
			if (boost.IsUpgradable ())
			{
				Manager<UIRoot>.Get ().ShowNotEnoughCoinsPopup ();
			}
			return;
		}

		sounds.PlayShopCash ();
		boost.Upgrade (ref coins);
		StrawberryPersistentData.Instance.SetTotalCoins (coins);
		StrawberryDataLoader.Instance.SaveData ();

		foreach (UIBoostObject row in rows)
		{
			row.UpdateUI ();
		}
		// The shop page shows the coins left.
		gameObject.SendMessageUpwards ("UpdateCoins", SendMessageOptions.DontRequireReceiver);
	}
}
