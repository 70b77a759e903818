using UnityEngine;
using System.Collections.Generic;
using DALTETEC.XML;

namespace TorroVex.Shop
{
	public class Pack
	{
		private CurrencyType	_currencyType;

		private int				_currencyPrice;

		private int				_activeSpecialOffer;


		internal IShopItem[]	items;

		internal Currency[]		currencies;

		internal Stickerpacks[]	stickerpacks;


		/// <summary>
		/// Shared scratch lists, reused by every pack and cleared after each read. This is not safe
		/// if two packs are read at the same time.
		/// </summary>
		private static List<IShopItem>		tmpItems = new List<IShopItem>(8);

		private static List<Currency>		tmpCurrencies = new List<Currency>(8);

		private static List<Stickerpacks>	tmpStickerpacks = new List<Stickerpacks>(4);


		public static bool hasDonePurchase = true;

		internal Pack()
		{
		}

		/// <summary>
		/// The identifier of this pack item
		/// </summary>
		/// <value>The identifier.</value>
		public string id { get; internal set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="Pack"/> give at start: all items will be assigned to player at start
		/// Used for the default pack that contains "free" items
		/// </summary>
		/// <value><c>true</c> if give at start; otherwise, <c>false</c>.</value>
		public bool giveAtStart { get; internal set; }

		/// <summary>
		/// Gets a value indicating whether this pack can be buyable only once or if it can be bought several times.
		/// Example of consumable packs: a bundle of candies
		/// </summary>
		/// <value><c>true</c> if consumable; otherwise, <c>false</c>.</value>
		public bool consumable { get; internal set; }

		public bool buyableWithCurrency { get; internal set; }

		public CurrencyType currencyType { get { return _currencyType; } }

		public int currencyPrice { get { return _currencyPrice; } }

		public bool comingSoon { get; internal set; }

		public bool abtestActive { get; internal set; }

		public bool hasSpecialOffers { get; internal set; }

		public bool	owned
		{
			// Packs given at start are always owned. The setter ignores its value, so ownership
			// can be set but never cleared.
			get { return giveAtStart || 1 == EncryptedPlayerPrefs.GetInt("pack_"+id+"_owned", 0); }

			set { EncryptedPlayerPrefs.SetInt("pack_"+id+"_owned", 1); } // It can be set as owned, but not unset
		}

		public int activeSpecialOffer
		{
			get { return hasSpecialOffers ? _activeSpecialOffer : -1; }

			// Any value below -1 is clamped to -1. Reading gives -1 whenever special offers are
			// off.
			set { _activeSpecialOffer = Mathf.Max(-1, value); }
		}

		internal void ReadFromXML(XMLNode xmlNode)
		{
			id = xmlNode.GetAttributeAsString("id");

			giveAtStart = xmlNode.GetAttributeAsBool("giveAtStart");

			consumable = xmlNode.GetAttributeAsBool("consumable");

			buyableWithCurrency = false;

			// A pack is buyable with currency only if both attributes are present; otherwise type
			// and price keep their defaults.
			if(	xmlNode.HasAttribute("currencyType") && 
				xmlNode.HasAttribute("currencyPrice") )
			{
				buyableWithCurrency = true;

				_currencyType = ShopUtils.ParseCurrencyType( xmlNode.GetAttributeAsString("currencyType") );

				_currencyPrice = xmlNode.GetAttributeAsInt("currencyPrice");
			}

			comingSoon = xmlNode.GetAttributeAsBool("comingSoon", false);

			abtestActive = false;

			hasSpecialOffers = false;

			StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;

			foreach(XMLNode childXMLNode in xmlNode.children)
			{
				if(childXMLNode.tagName.Equals("specialOffer"))
				{
					// If there are several specialOffer nodes, the last one decides.
					hasSpecialOffers = childXMLNode.GetAttributeAsBool("active", false);
				}

				// read contained items
				if(childXMLNode.tagName.Equals("item"))
				{
					// Item ids that are unknown are skipped without error, so this needs the items
					// to be loaded before the packs.
					IShopItem item = dataLoader.GetItemFromId( childXMLNode.GetAttributeAsString("id") );

					if(null != item)
					{
						tmpItems.Add(item);
					}
				}

				// read contained currencies
				if(childXMLNode.tagName.Equals("currency"))
				{
					Currency currency = new Currency();

					currency.type		= ShopUtils.ParseCurrencyType( childXMLNode.GetAttributeAsString("type", string.Empty) );

					// Only fruit currencies read fruitType; for all others the field is set to
					// Strawberry.
					currency.fruitType	= currency.type == CurrencyType.Fruits ? ShopUtils.ParseFruitType( childXMLNode.GetAttributeAsString("fruitType", string.Empty) ) : FruitType.Strawberry;

					currency.quantity	= childXMLNode.GetAttributeAsInt("quantity"); 

					tmpCurrencies.Add(currency);
				}

				// read contained stickerpacks
				if(childXMLNode.tagName.Equals("stickerpacks"))
				{
					Stickerpacks pack = new Stickerpacks();
					
					pack.type		= ShopUtils.ParseStickerpackType( childXMLNode.GetAttributeAsString("type", string.Empty) );
					
					pack.quantity	= childXMLNode.GetAttributeAsInt("quantity"); 
					
					tmpStickerpacks.Add(pack);
				}
			}

			items = tmpItems.ToArray();

			currencies = tmpCurrencies.ToArray();

			stickerpacks = tmpStickerpacks.ToArray();

			tmpItems.Clear();

			tmpCurrencies.Clear();

			tmpStickerpacks.Clear();
		}

		public void GiveToPlayer()
		{
			// when giving pack to player, set hasDonePurchase as true (required to know if we need to show special offers)
			if(!hasDonePurchase) { hasDonePurchase = true; }

			// try to buy all contained items for free
			int dummyCurrency = int.MaxValue;

			foreach(IShopItem item in items)
			{
				if(!item.owned)
				{
					item.Buy(ref dummyCurrency);
				}
			}

			// give currencies
			StrawberryPersistentData persistentData = StrawberryPersistentData.Instance;

			if(currencies.Length > 0)
			{
				foreach(Currency currency in currencies)
				{
					switch(currency.type)
					{
						case CurrencyType.Coins:

							// Nothing guards against overflow: adding a very large quantity to the
							// total can wrap.
							int totalCoins = persistentData.GetTotalCoins() + currency.quantity;

							persistentData.SetTotalCoins(totalCoins);

							break;

						case CurrencyType.Fruits:

							int fruitQuantity = persistentData.GetFruitQuantity(currency.fruitType) + currency.quantity;

							persistentData.SetFruitQuantity(currency.fruitType, fruitQuantity);

							break;
					}
				}
			}

			// give stickerpacks
			if(stickerpacks.Length > 0)
			{
				foreach(Stickerpacks stickerpack in stickerpacks)
				{
					persistentData.GiveStickerPack(stickerpack.type, stickerpack.quantity);
				}
			}
		}

		public static Pack Create(XMLNode xmlNode)
		{
			Pack pack = new Pack();

			pack.ReadFromXML(xmlNode);

			return pack;
		}
	}
}
