using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TorroVex.Stickers;

/// <summary>
/// Owns the sticker decks (the data loader's deck list, in order, linked prev/next) and loads them one after the
/// other; picks the stickers and decorations of an opened pack; keeps the sorting order of placed decorations;
/// loads the decorations while the book is open; keeps the sticker pack picked up in a run until it is given
/// (a small pack: when the book or the packs offer after the reward opens, or when the next run starts;
/// OnStartGame comes from StrawberryGame when this sits on its object).
/// </summary>
[AddComponentMenu("TorroVex/Managers/StrawberryStickersManager")]
public class StrawberryStickersManager : Manager<StrawberryStickersManager>
{
	public enum StickerPackType
	{
		Small,
		Medium,
		Big,
		Count
	}

	public static StrawberryStickersManager Instance
	{
		get { return Get (); }
	}

	/// <summary>Material of the book's stickers not attached yet.</summary>
	public Material stickerMissingMaterial;
	/// <summary>Card of the packs page (a MeshRenderer, a child "card_plane_shadow" with a renderer).</summary>
	public GameObject stickerBackground;
	/// <summary>Card overlay with children "card_textfield" (UITextField) and "card_rays" (SpriteRenderer).</summary>
	public GameObject stickerPlus;
	public Texture stickerBgBonus;
	public Texture stickerBgDecoration;
	public Texture stickerBgSpecial;
	public Texture stickerBgStandard;
	/// <summary>One per StickerPackType (Small, Medium, Big).</summary>
	public Texture[] stickerPackTextures;
	/// <summary>Percent chance that a pack's bonus card is coins rather than fruits.</summary>
	public int bonusCoinProbability = 50;
	/// <summary>Track length from the run's start after which the run's sticker pack may come.</summary>
	public float stickerDistance = 1000f;

	protected List<Deck> decks = new List<Deck> ();
	protected Dictionary<string, Deck> decksById = new Dictionary<string, Deck> ();
	protected bool stickerTaken;
	protected IEnumerator decorationsLoading;

	private void Start ()
	{
		Deck prev = null;
		foreach (DALTETEC.XML.XMLNode node in StrawberryDataLoader.Instance.decks)
		{
			Deck deck = Deck.Create (node);
			deck.prev = prev;
			if (prev != null)
			{
				prev.next = deck;
			}
			prev = deck;
			decks.Add (deck);
			decksById.Add (deck.id, deck);
		}
		StartCoroutine (LoadDecks ());
	}

	private IEnumerator LoadDecks ()
	{
		foreach (Deck deck in decks)
		{
			yield return StartCoroutine (deck.LoadResources ());
		}
	}

	public Deck GetDeckById (string id)
	{
		Deck deck;
		decksById.TryGetValue (id, out deck);
		return deck;
	}

	/// <summary>Fills the list with the decks, in book order.</summary>
	public void GetAllDecks (List<Deck> allDecks)
	{
		allDecks.Clear ();
		allDecks.AddRange (decks);
	}

	/// <summary>
	/// Adds count stickers (special or simple ones), each another, from the pages reached in every loaded deck (up to
	/// its first page with a missing sticker): a bought pack's are missing ones while there are some, others may be
	/// owned already. With none there, from all the pages.
	/// </summary>
	public void PickStickers (int count, bool special, bool bought, List<Sticker> stickers)
	{
		Deck.GetStickersFlags kind = special ? Deck.GetStickersFlags.Special : Deck.GetStickersFlags.Simple;
		List<Sticker> candidates = new List<Sticker> ();
		for (int i = 0; i < count; ++i)
		{
			if ((!bought || CollectStickers (candidates, kind | Deck.GetStickersFlags.NotOwned, true, stickers) == 0)
				&& CollectStickers (candidates, kind, true, stickers) == 0
				&& CollectStickers (candidates, kind, false, stickers) == 0)
			{
				return;
			}
			stickers.Add (candidates[Random.Range (0, candidates.Count)]);
		}
	}

	private int CollectStickers (List<Sticker> candidates, Deck.GetStickersFlags flags, bool reachedPagesOnly, List<Sticker> picked)
	{
		candidates.Clear ();
		foreach (Deck deck in decks)
		{
			if (deck.isDone)
			{
				deck.GetAllStickers (candidates, flags, reachedPagesOnly ? GetReachedPagesMask (deck) : int.MaxValue);
			}
		}
		candidates.RemoveAll (picked.Contains);
		return candidates.Count;
	}

	/// <summary>The pages up to the first one with a missing sticker (all when none is missing).</summary>
	private int GetReachedPagesMask (Deck deck)
	{
		for (int page = 0; page < deck.pagesCount; ++page)
		{
			if (deck.GetStickersByPage (page).Exists (s => !s.owned))
			{
				return (2 << page) - 1;
			}
		}
		return int.MaxValue;
	}

	/// <summary>Adds count decorations of the loaded decks, each another while there are enough.</summary>
	public void PickDecorations (int count, List<StickerDecoration> decorations)
	{
		List<StickerDecoration> all = new List<StickerDecoration> ();
		foreach (Deck deck in decks)
		{
			if (deck.isDone)
			{
				deck.GetAllDecorations (all);
			}
		}
		for (int i = 0; i < count && all.Count > 0; ++i)
		{
			List<StickerDecoration> candidates = all.FindAll (d => !decorations.Contains (d));
			if (candidates.Count == 0)
			{
				candidates = all;
			}
			decorations.Add (candidates[Random.Range (0, candidates.Count)]);
		}
	}

	/// <summary>The offset above every decoration placed on that page (of any deck's decorations).</summary>
	public int GetNextSortingOrderOffset (string deckId, int pageIndex)
	{
		int max = -1;
		foreach (Deck deck in decks)
		{
			max = Mathf.Max (max, deck.GetMaxSortingOrderOffset (deckId, pageIndex));
		}
		return max + 1;
	}

	public void OnDecorationRemoved (string deckId, int pageIndex, int sortingOrderOffset)
	{
		foreach (Deck deck in decks)
		{
			deck.OnDecorationRemoved (deckId, pageIndex, sortingOrderOffset);
		}
	}

	/// <summary>Loads the decorations of every deck (each once loaded), then calls onReady.</summary>
	public void OnEnterStickersBook (System.Action onReady)
	{
		GiveTakenStickerPack ();
		decorationsLoading = LoadDecorations (onReady);
		StartCoroutine (decorationsLoading);
	}

	private IEnumerator LoadDecorations (System.Action onReady)
	{
		foreach (Deck deck in decks)
		{
			while (!deck.isDone)
			{
				yield return null;
			}
			yield return StartCoroutine (deck.LoadDecorations ());
		}
		decorationsLoading = null;
		onReady ();
	}

	public void OnExitFromStickersBook ()
	{
		if (decorationsLoading != null)
		{
			StopCoroutine (decorationsLoading);
			decorationsLoading = null;
		}
		foreach (Deck deck in decks)
		{
			deck.UnloadDecorations ();
		}
	}

	/// <summary>Frees what the dealt cards loaded (sticker sprites, decorations atlases).</summary>
	public void OnExitFromStickerPackPage ()
	{
		Resources.UnloadUnusedAssets ();
	}

	public void OnStickerTaken ()
	{
		stickerTaken = true;
	}

	/// <summary>True from the pickup of a run's sticker pack until the pack is given.</summary>
	public bool HasTakenStickerLastRun ()
	{
		return stickerTaken;
	}

	public float GetStickerDistance ()
	{
		return stickerDistance;
	}

	/// <summary>True when there is a pack to open, the run's one included.</summary>
	public bool ShouldShowPacksAfterReward ()
	{
		return stickerTaken || StrawberryPersistentData.Instance.GetStickerPacksCount () > 0;
	}

	/// <summary>The packs offer leads to the packs page: the run's pack is given to be opened there.</summary>
	public void OnShowPacksAfterReward ()
	{
		GiveTakenStickerPack ();
	}

	private void OnStartGame ()
	{
		GiveTakenStickerPack ();
	}

	private void GiveTakenStickerPack ()
	{
		if (stickerTaken)
		{
			stickerTaken = false;
			StrawberryPersistentData.Instance.GiveStickerPack (StickerPackType.Small);
		}
	}
}
