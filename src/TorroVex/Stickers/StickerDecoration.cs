/*
 * Tracks how many copies of one stackable decoration the player owns and where each placed copy
 * sits on the sticker collection pages. LoadData builds the placement array from encrypted player
 * prefs, so it must run before any other member that reads placingDatas. Place, Move and Remove
 * change that array in memory, and SaveData writes it to player prefs and to the sync stream.
 * Sorting offsets are shared per deck page with the stickers manager: Place asks it for the next
 * offset, and Remove reports the removed offset so every decoration on that page can close the gap
 * through OnDecorationRemoved.
 */
using System;
using DALTETEC.Core;
using UnityEngine;

namespace TorroVex.Stickers
{
	/// <summary>
	/// StickerDecoration is a non-sticker type sticker to decorate the sticker collection page.
	/// Since this type of sticker is stackable, it holds a list of placed decations in its sticker collection pages.
	/// </summary>
	public class StickerDecoration
	{
		public struct PlacingData
		{

			public string deckId;

			public int pageIndex;

			public Vector2 position;

			/// <summary>
			/// Sortint order offset.
			/// Bigger values will get rendered later.
			/// </summary>
			public int sortingOrderOffset;
		}

		public struct PlacedDecoration
		{

			public Vector2 position;

			public int index;

			/// <summary>
			/// Sortint order offset.
			/// Bigger values will get rendered later.
			/// </summary>
			public int sortingOrderOffset;
		}

		/// <summary>
		/// GiveToPlayer caps the owned count here, so at 20 a further gift leaves 20.
		/// </summary>
		const int kMaxDecorationsCount = 20;

		const string kNumOwn = "_no";
		const string kNumPlaced = "_np";

		/// <summary>
		/// Per-copy keys append the copy index, so for id "star" copy 2 stores its deck under
		/// "star_pdid_2".
		/// </summary>
		const string kDeckId = "_pdid_";
		const string kPageIndex = "_pdpi_";
		const string kPositionX = "_pdpx_";
		const string kPositionY = "_pdpy_";
		const string kSortingOrderOffset = "_psoo_";

		/// <summary>
		/// One entry per placed copy, in placement order; the array index is the handle that Place
		/// returns and that Move, Remove and GetSortingOrderOffset take.
		/// </summary>
		PlacingData[] placingDatas;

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
		/// Number of individual decorations owned to the player.
		/// </summary>
		/// <value>The number own.</value>
		public int numOwn {
			get;
			internal set;
		}

		/// <summary>
		/// Gets a number of decorations that the player can place into the sticker collection pages.
		/// </summary>
		/// <value>The num placeable.</value>
		public int numPlaceable {
			get {
				return numOwn - placingDatas.Length;
			}
		}

		/// <summary>
		/// Primary sprite.
		/// </summary>
		public Sprite sprite {
			get;
			internal set;
		}

		/// <summary>
		/// Sprite for when this decoration is being placed.
		/// </summary>
		public Sprite ghostSprite {
			get;
			internal set;
		}

		#region Internal Methods

		internal void LoadData ()
		{
			numOwn = EncryptedPlayerPrefs.GetInt (id + kNumOwn, 0);

			// Stored placements beyond the owned count are not loaded; with 3 owned and 5 stored,
			// only copies 0 to 2 are read.
			var numPlaced = Mathf.Min (numOwn, EncryptedPlayerPrefs.GetInt (id + kNumPlaced, 0));

			// A new array replaces the old one, so any unsaved in-memory placements are dropped on
			// reload.
			placingDatas = new PlacingData[numPlaced];
			for (int i = 0; i < numPlaced; ++i) {
				placingDatas [i].deckId = EncryptedPlayerPrefs.GetString (id + kDeckId + i, string.Empty);
				placingDatas [i].pageIndex = EncryptedPlayerPrefs.GetInt (id + kPageIndex + i, 0);
				placingDatas [i].position = new Vector2 (
					EncryptedPlayerPrefs.GetFloat (id + kPositionX + i, 0f),
					EncryptedPlayerPrefs.GetFloat (id + kPositionY + i, 0f)
				);
				placingDatas [i].sortingOrderOffset = EncryptedPlayerPrefs.GetInt (id + kSortingOrderOffset + i, 0);
			}
		}

		internal void ReloadData ()
		{
			var previousNumOwn = numOwn;
			LoadData ();

			// Only the owned count is kept from memory when storage is lower, e.g. 4 in memory and
			// 2 stored keeps 4 and writes it back; placements always come from storage.
			if (previousNumOwn > numOwn) {
				numOwn = previousNumOwn;
				EncryptedPlayerPrefs.SetInt (id + kNumOwn, numOwn);
			}
		}

		internal void SaveData (StreamedPersistentData syncData)
		{
			EncryptedPlayerPrefs.SetInt (id + kNumOwn, numOwn);
			syncData.SetInt (id + kNumOwn, numOwn);

			// The saved count bounds the loop in LoadData, so indexed keys left from an earlier,
			// larger save are ignored on load.
			var numPlaced = placingDatas.Length;
			EncryptedPlayerPrefs.SetInt (id + kNumPlaced, numPlaced);
			syncData.SetInt (id + kNumPlaced, numPlaced);

			for (int i = 0; i < numPlaced; ++i) {
				EncryptedPlayerPrefs.SetString (id + kDeckId + i, placingDatas [i].deckId);
				syncData.SetString (id + kDeckId + i, placingDatas [i].deckId);
				EncryptedPlayerPrefs.SetInt (id + kPageIndex + i, placingDatas [i].pageIndex);
				syncData.SetInt (id + kPageIndex + i, placingDatas [i].pageIndex);
				EncryptedPlayerPrefs.SetFloat (id + kPositionX + i, placingDatas [i].position.x);
				syncData.SetFloat (id + kPositionX + i, placingDatas [i].position.x);
				EncryptedPlayerPrefs.SetFloat (id + kPositionY + i, placingDatas [i].position.y);
				syncData.SetFloat (id + kPositionY + i, placingDatas [i].position.y);
				EncryptedPlayerPrefs.SetInt (id + kSortingOrderOffset + i, placingDatas [i].sortingOrderOffset);
				syncData.SetInt (id + kSortingOrderOffset + i, placingDatas [i].sortingOrderOffset);
			}
		}

		internal int GetMaxSortingOrderOffset (string deckId, int pageIndex)
		{
			// Stays -1 when no copy of this decoration lies on the given deck page.
			var maxSortingOrderOffset = -1;
			var numPlaced = placingDatas.Length;
			for (int i = 0; i < numPlaced; ++i) {
				if (placingDatas [i].deckId == deckId && placingDatas [i].pageIndex == pageIndex) {
					maxSortingOrderOffset = Mathf.Max (maxSortingOrderOffset, placingDatas [i].sortingOrderOffset);
				}
			}

			return maxSortingOrderOffset;
		}

		/// <summary>
		/// Each copy on the same page whose offset is above the removed one moves down by one, so
		/// offsets 0, 1, 2 with 1 removed become 0 and 1.
		/// </summary>
		internal void OnDecorationRemoved (string deckId, int pageIndex, int sortingOrderOffset)
		{
			var numPlaced = placingDatas.Length;
			for (int i = 0; i < numPlaced; ++i) {
				if (placingDatas [i].deckId == deckId && placingDatas [i].pageIndex == pageIndex && placingDatas [i].sortingOrderOffset > sortingOrderOffset) {
					placingDatas [i].sortingOrderOffset--;
				}
			}
		}

		#endregion

		#region Public Methods

		public int GetSortingOrderOffset (int placedIndex)
		{
			return placingDatas [placedIndex].sortingOrderOffset;
		}

		/// <summary>
		/// Appends the copy at the end of the array, and its sorting offset comes from the stickers
		/// manager for that deck page.
		/// </summary>
		public int Place (string deckId, int pageIndex, Vector2 position)
		{
			var newIndex = placingDatas.Length;
			Array.Resize (ref placingDatas, newIndex + 1);
			placingDatas [newIndex] = new PlacingData { deckId = deckId, pageIndex = pageIndex, position = position, sortingOrderOffset = StrawberryStickersManager.Instance.GetNextSortingOrderOffset (deckId, pageIndex) };

			return newIndex;
		}

		public void Move (int index, Vector2 position)
		{
			placingDatas [index].position = position;
		}

		/// <summary>
		/// Entries after index shift down by one, so removing 1 from A, B, C leaves A, C with C now
		/// at index 1; the manager is told after the array shrinks.
		/// </summary>
		public void Remove (int index)
		{
			var end = placingDatas.Length - 1;
			var deckId = placingDatas [index].deckId;
			var pageIndex = placingDatas [index].pageIndex;
			var sortingOrderOffset = placingDatas [index].sortingOrderOffset;

			for (int i = index; i < end; ++i) {
				placingDatas [i] = placingDatas [i + 1];
			}

			Array.Resize (ref placingDatas, end);

			StrawberryStickersManager.Instance.OnDecorationRemoved (deckId, pageIndex, sortingOrderOffset);
		}

		/// <summary>
		/// Reuses the caller's buffer across calls, creating 16 slots when null and doubling when
		/// full, so a 17th match grows it to 32; only the first returned-count entries are valid.
		/// </summary>
		public int GetPlacedDecorations (string deckId, int pageIndex, ref PlacedDecoration[] placedDecorations)
		{
			if (placedDecorations == null) {
				placedDecorations = new PlacedDecoration[16];
			}
			var count = 0;
			var i = 0;
			foreach (var placingData in placingDatas) {
				if (placingData.deckId.Equals (deckId) && placingData.pageIndex == pageIndex) {
					if (count == placedDecorations.Length)
						Array.Resize (ref placedDecorations, placedDecorations.Length * 2);
					// index is the position in placingDatas, which Move and Remove take.
					placedDecorations [count++] = new PlacedDecoration { position = placingData.position, index = i, sortingOrderOffset = placingData.sortingOrderOffset };
				}
				i++;
			}
			return count;
		}

		/// <summary>
		/// Writes the new count to player prefs only; the sync stream gets it on the next SaveData.
		/// </summary>
		public void GiveToPlayer ()
		{
			numOwn = Mathf.Min (kMaxDecorationsCount, numOwn + 1);
			EncryptedPlayerPrefs.SetInt (id + kNumOwn, numOwn);
		}

		#endregion
	}
}
