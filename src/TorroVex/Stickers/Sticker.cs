using System.Collections.Generic;
using UnityEngine;

namespace TorroVex.Stickers
{
	/// <summary>
	/// An individual sticker model.
	/// </summary>
	public class Sticker
	{
		/// <summary>
		/// The identifier.
		/// </summary>
		public string id {
			get;
			internal set;
		}

		/// <summary>
		/// The associated deck's identifier.
		/// </summary>
		public string deckId {
			get;
			internal set;
		}

		/// <summary>
		/// The associated page index.
		/// </summary>
		public int pageIndex {
			get;
			internal set;
		}

		/// <summary>
		/// Indicates that the sticker is marked as a special one.
		/// </summary>
		public bool isSpecial {
			get;
			internal set;
		}

		/// <summary>
		/// Indicates that owned to the player.
		/// By default, all stickers are missing (not owned).
		/// </summary>
		public bool owned {
			get;
			internal set;
		}

		/// <summary>
		/// Number of stickers in the same page which share the same 'sticker position index'.
		/// </summary>
		public int totalStickersInpage {
			get;
			internal set;
		}

		/// <summary>
		/// Number of owned stickers in the same page which share the same 'sticker position index'.
		/// So if missingStickersInpage == 1 then this sticker should be the missing one
		/// if the user is able to get a sticker.
		/// </summary>
		public int missingStickersInpage {
			get;
			internal set;
		}

		/// <summary>
		/// Gets number of owned stickers in the same page which share the same 'sticker position index'.
		/// </summary>
		public int ownedStickersInPage {
			get {
				// Example: 4 stickers sharing the position, 1 still missing, gives 3 owned.
				return totalStickersInpage - missingStickersInpage;
			}
		}

		public bool toBeAttached;

		/// <summary>
		/// Gets the card area occupied by the sticker before card scale up.
		/// </summary>
		public Rect stickerRect {
			get;
			internal set;
		}

		#region Internal Methods

		internal void LoadData ()
		{
			owned = EncryptedPlayerPrefs.GetBool (id, false);
			// The pending-attach flag is not persisted, so a fresh load always clears it.
			toBeAttached = false;
		}

		internal void ReloadData ()
		{
			var previousOwned = owned;
			var previousToBeAttached = toBeAttached;

			LoadData ();

			// Keeps the in-memory pending-attach state across a reload, since LoadData resets it.
			toBeAttached = previousToBeAttached;

			// Ownership is never lost on reload; a stored false after true is overwritten with
			// true.
			if (previousOwned && !owned) {
				owned = true;
				EncryptedPlayerPrefs.SetBool (id, owned);
			}
		}

		internal void SaveData (DALTETEC.Core.StreamedPersistentData syncData)
		{
			EncryptedPlayerPrefs.SetBool (id, owned);
			syncData.SetBool (id, owned);
		}

		#endregion

		#region Public Methods

		public void GiveToPlayer ()
		{
			owned = true;
			EncryptedPlayerPrefs.SetBool (id, owned);

			toBeAttached = true;
			// Every sticker on the same page, this one included, has its missing count lowered by
			// one so they all keep the same value.
			--missingStickersInpage;

			StrawberryStickersManager manager = StrawberryStickersManager.Instance;
			if (null == manager)
				return;

			Deck deck = manager.GetDeckById (deckId);

			List<Sticker> stickers = deck.GetStickersByPage (pageIndex);
			foreach (var sticker in stickers) {
				if (this == sticker)
					continue;
				--sticker.missingStickersInpage;
			}
		}

		#endregion
	}
}
