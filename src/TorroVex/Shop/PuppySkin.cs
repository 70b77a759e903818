/*
 * Puppy skin item that can point by id to two packs, a plain one and one that includes the
 * character. The pack properties look the ids up through the data loader on each access. Buying
 * charges the price, reports a BuyPuppy feat and equips the skin. Reloading reports the feat when
 * ownership appears.
 */
using UnityEngine;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class PuppySkin : ShopItemBase
	{
		public bool isNewShopSession { get; protected set; }

		public string packId { get; internal set; }

		public string packWithCharacterId { get; internal set; }

		/// <summary>
		/// Both ids default to empty when their XML attribute is missing, so an empty id means no
		/// pack.
		/// </summary>
		public bool hasPack { get { return null != packId && 0 < packId.Length; } }

		public bool hasPackWithCharacter { get { return null != packWithCharacterId && 0 < packWithCharacterId.Length; } }

		public Pack pack { get { return StrawberryDataLoader.Instance.GetPack(packId); } }

		public Pack packWithCharacter { get { return StrawberryDataLoader.Instance.GetPack(packWithCharacterId); } }

		internal PuppySkin()
		{
			type = ItemType.PuppySkin;
		}

		internal override void ReadFromXml(XMLNode xmlNode)
		{
			base.ReadFromXml(xmlNode);

			packId = xmlNode.GetAttributeAsString("pack", string.Empty);

			packWithCharacterId = xmlNode.GetAttributeAsString("packWithCharacter", string.Empty);
		}

		public override void Buy(ref int currency)
		{
			base.Buy(ref currency);

			// track buy event for feats
			StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.BuyPuppy, (int)fruitType);

			// equip when bought
			Equip ();
		}

		public override void ReloadData()
		{
			bool wasOwned = owned;

			base.ReloadData();

			// track buy event for feats
			if(!wasOwned && owned)
			{
				StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.BuyPuppy, (int)fruitType);
			}
		}

		/// <summary>
		/// Keeps isNew fixed for the current shop visit.
		/// </summary>
		public void OnEnterShop() { isNewShopSession = isNew; }
	}
}
