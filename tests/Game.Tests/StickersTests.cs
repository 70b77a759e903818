using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TorroVex.Stickers;
using Xunit;

/// <summary>
/// The sticker packs, the sticker book and its decorations, in the whole main scene, driven by taps, drags and
/// swipes through the stand-in's Input.
/// </summary>
public class StickersTests : Game
{
	private UIStickerBookPage book;
	private readonly UIStickerPacksPage packs;
	private readonly List<Deck> decks = new List<Deck> ();

	/// <summary>A player past the tutorials, on the start page.</summary>
	public StickersTests ()
	{
		Start ();
		book = scene.uiRoot.GetComponentsInChildren<UIStickerBookPage> (true)[0];
		packs = scene.uiRoot.GetComponentsInChildren<UIStickerPacksPage> (true)[0];
		StrawberryStickersManager.Instance.GetAllDecks (decks);
	}

	/// <summary>Every sticker but those named owned and attached already.</summary>
	private void OwnStickersBut (params string[] missing)
	{
		List<Sticker> stickers = new List<Sticker> ();
		decks.ForEach (d => d.GetAllStickers (stickers));
		foreach (Sticker s in stickers.FindAll (s => Array.IndexOf (missing, s.id) < 0))
		{
			s.GiveToPlayer ();
			s.toBeAttached = false;
		}
	}

	private Sticker StickerById (string id)
	{
		List<Sticker> all = new List<Sticker> ();
		decks.ForEach (d => d.GetAllStickers (all));
		return all.Find (s => s.id == id);
	}

	private List<StickerDecoration> Decorations ()
	{
		List<StickerDecoration> all = new List<StickerDecoration> ();
		decks.ForEach (d => d.GetAllDecorations (all));
		return all;
	}

	private bool OnPage (string deckId, int page)
	{
		Deck deck = book.GetCurrentDeck ();
		return !book.isLoading && book.pagesElementsObj.activeSelf && deck.id == deckId && deck.GetPagesRoot ().CurrentPageIndex () == page;
	}

	private void OpenDeck (string id)
	{
		UIStickerIndexObject row = Array.Find (UnityEngine.Object.FindObjectsOfType<UIStickerIndexObject> (), r => r.deck.id == id);
		SceneKit.Tap (SceneKit.ScreenPoint (row.btElement));
		Assert.True (Within (2f, () => OnPage (id, 0)));
	}

	private static UIButton CardButton ()
	{
		return SceneKit.FindButton ("btCollect") ?? SceneKit.FindButton ("btSell");
	}

	/// <summary>
	/// Opens the pack on the packs page with a tap and collects (or sells) its cards one by one until none is
	/// left or a new sticker's card takes the player to the book; gives the number of cards taken.
	/// </summary>
	private int OpenPackAndTakeCards ()
	{
		EngineLoop.AdvanceSeconds (1.5f);
		TapAt (Vector3.zero);
		Assert.True (Within (6f, () => CardButton () != null));
		int cards = 0;
		for (UIButton card = CardButton (); card != null && cards < 10; card = CardButton ())
		{
			int left = packs.StackSize;
			SceneKit.Tap (SceneKit.ScreenPoint (card));
			Assert.True (Within (8f, () => packs.StackSize < left));
			// A card counted up holds the buttons for a moment (a tap then is not taken); a new sticker's leaves.
			Within (1f, () => scene.ui.ActivePageName != "StickerPacksPage");
			cards++;
		}
		return cards;
	}

	/// <summary>From the start page through the book's packs button.</summary>
	private void GoToPacksPage ()
	{
		Tap ("StickerBookButton");
		Tap ("StickerButton");
		Assert.Equal ("StickerPacksPage", scene.ui.ActivePageName);
	}

	/// <summary>A bought medium pack deals a missing sticker last; its card's "stick" opens the book on its page to attach it.</summary>
	private void GetANewStickerFromABoughtPack (string deckId)
	{
		StrawberryPersistentData.Instance.GiveStickerPack (StrawberryStickersManager.StickerPackType.Medium, 1);
		GoToPacksPage ();
		Assert.Equal (4, OpenPackAndTakeCards ());
		Assert.True (Within (3f, () => scene.ui.ActivePageName == "StickerBookPage" && book.pagesElementsObj.activeSelf));
		Assert.Equal (deckId, book.GetCurrentDeck ().id);
		Assert.True (book.IsAttachingSticker ());
	}

	[Fact]
	public void OpensABigAMediumAndASmallPackAndGetsTheirCards ()
	{
		OwnStickersBut ();
		StrawberryStickersManager.Instance.bonusCoinProbability = 100;
		foreach (StrawberryStickersManager.StickerPackType type in new[] { StrawberryStickersManager.StickerPackType.Small, StrawberryStickersManager.StickerPackType.Medium, StrawberryStickersManager.StickerPackType.Big })
		{
			StrawberryPersistentData.Instance.GiveStickerPack (type);
		}
		GoToPacksPage ();

		// Biggest first: 3 decorations, a sticker and a special one (both owned: sold for 100 and 200 coins); then
		// 2 decorations, a sticker and a 25 coins bonus; then 2 decorations and the bonus.
		int[,] expected = { { 5, 300, 3 }, { 4, 125, 2 }, { 3, 25, 2 } };
		for (int pack = 0; pack < 3; pack++)
		{
			int coins = Coins, decorations = Decorations ().Sum (d => d.numOwn);
			Assert.Equal (expected[pack, 0], OpenPackAndTakeCards ());
			Assert.Equal (expected[pack, 1], Coins - coins);
			Assert.Equal (expected[pack, 2], Decorations ().Sum (d => d.numOwn) - decorations);
		}
		Assert.Equal (0, StrawberryPersistentData.Instance.GetStickerPacksCount ());
		Assert.True (packs.tfNoMoreStickers.gameObject.activeInHierarchy);
		NoErrors ();
	}

	/// <summary>Collect pressed again as soon as the bonus on top has counted up: the next card is not taken with it.</summary>
	[Fact]
	public void CollectPressedAsACountUpEndsKeepsTheNextCard ()
	{
		StrawberryPersistentData.Instance.GiveStickerPack (StrawberryStickersManager.StickerPackType.Small);
		GoToPacksPage ();
		EngineLoop.AdvanceSeconds (1.5f);
		TapAt (Vector3.zero);
		Assert.True (Within (6f, () => CardButton () != null));
		SceneKit.Tap (SceneKit.ScreenPoint (CardButton ()));
		Assert.True (Within (8f, () => packs.StackSize == 2));
		SceneKit.Tap (SceneKit.ScreenPoint (CardButton ()));
		EngineLoop.AdvanceSeconds (1f);
		Assert.Equal (2, packs.StackSize);
		NoErrors ();
	}

	[Fact]
	public void AttachesANewStickerInTheBookAndEarnsACoinPerTap ()
	{
		OwnStickersBut ("d1_ladybug", "d1_snail");
		GetANewStickerFromABoughtPack ("deck1");
		Sticker got = StickerById ("d1_ladybug").owned ? StickerById ("d1_ladybug") : StickerById ("d1_snail");

		// The sticker grows in for a second, then takes taps for three.
		EngineLoop.AdvanceSeconds (1.5f);
		int coins = Coins;
		for (int tap = 0; tap < 5; tap++)
		{
			TapAt (Vector3.zero);
			EngineLoop.AdvanceSeconds (0.35f);
		}
		Assert.True (Within (4f, () => !book.isLoading));

		Assert.Equal (5, Coins - coins);
		Assert.True (got.owned && !got.toBeAttached);
		UIDeckSticker[] onPage = book.GetCurrentDeck ().GetPagesRoot ().pages[0].stickers;
		Assert.Single (Array.FindAll (onPage, s => s.questionMark.activeSelf));
		Assert.False (Array.Find (onPage, s => s.sticker == got).questionMark.activeSelf);
		Assert.Null (scene.ui.FrontPopup);
		NoErrors ();
	}

	/// <summary>
	/// A new sticker from a pack with a card left: once it is stuck, the book's Back, and for the next pack its packs
	/// button, lead back to the packs page, where the card left is taken and the next pack opens.
	/// </summary>
	[Fact]
	public void TheBookGoesBackToThePacksPageWhileItHoldsCards ()
	{
		OwnStickersBut ("d1_ladybug", "d1_snail");
		StrawberryPersistentData.Instance.GiveStickerPack (StrawberryStickersManager.StickerPackType.Big, 2);
		GoToPacksPage ();
		Action stickTheNewSticker = () =>
		{
			// Three decorations, then the new sticker's card leaves for the book with the special one's left.
			Assert.Equal (4, OpenPackAndTakeCards ());
			Assert.True (Within (3f, () => scene.ui.ActivePageName == "StickerBookPage" && book.IsAttachingSticker ()));
			EngineLoop.AdvanceSeconds (1.5f);
			TapAt (Vector3.zero);
			Assert.True (Within (5f, () => !book.isLoading));
		};
		Action takeTheCardLeft = () =>
		{
			Assert.Equal ("StickerPacksPage", scene.ui.ActivePageName);
			SceneKit.Tap (SceneKit.ScreenPoint (CardButton ()));
			Assert.True (Within (8f, () => packs.StackSize == 0));
		};

		stickTheNewSticker ();
		Tap ("BackButton");
		takeTheCardLeft ();

		// The next pack's sticker completes the page; its prize taken, the book's packs button leads to the packs page.
		stickTheNewSticker ();
		Assert.True (Within (6f, () => scene.ui.FrontPopup != null && scene.ui.FrontPopup.name == "PageCompletedPopup"));
		Tap ("BtCollect");
		Assert.True (Within (8f, () => scene.ui.FrontPopup == null));
		Tap ("StickerButton");
		takeTheCardLeft ();
		Assert.Equal (0, StrawberryPersistentData.Instance.GetStickerPacksCount ());
		NoErrors ();
	}

	[Fact]
	public void CompletesAPageAndCollectsItsPrizeOnce ()
	{
		OwnStickersBut ("d2_bone");
		GetANewStickerFromABoughtPack ("deck2");
		Assert.True (Within (6f, () => scene.ui.FrontPopup != null && scene.ui.FrontPopup.name == "PageCompletedPopup"));

		int coins = Coins;
		Tap ("BtCollect");
		Assert.True (Within (8f, () => scene.ui.FrontPopup == null));
		Assert.Equal (100, Coins - coins);

		// Back on the index and into the deck again: the page's prize is not offered twice.
		Tap ("BackButton");
		OpenDeck ("deck2");
		EngineLoop.Advance (10);
		Assert.Null (scene.ui.FrontPopup);
		NoErrors ();
	}

	[Fact]
	public void PlacesMovesAndRemovesDecorationsUpToThePageLimit ()
	{
		StickerDecoration flower = Decorations ().Find (d => d.id == "d1_flower");
		StickerDecoration star = Decorations ().Find (d => d.id == "d1_star");
		for (int i = 0; i < 11; i++)
		{
			flower.GiveToPlayer ();
		}
		star.GiveToPlayer ();
		Tap ("StickerBookButton");
		OpenDeck ("deck1");
		Func<StickerDecoration, Vector3> inScroller = deco => Array.Find (book.decorationsScroller.GetComponentsInChildren<UIStickerDecoration> (), d => d.decoration == deco).transform.position;

		// The star, then flowers, dragged from the scroller onto the page until it holds ten.
		SceneKit.Drag (inScroller (star), new Vector3 (-2f, 2f, 0f));
		for (int n = 1; n < 10; n++)
		{
			SceneKit.Drag (inScroller (flower), new Vector3 (-2f + (n % 5), n < 5 ? 2f : 0.5f, 0f));
		}
		Assert.Equal (10, book.CurrentDecorationsCountOnPage ());
		Assert.Equal (0, star.numPlaceable);
		Assert.Equal (2, flower.numPlaceable);

		// An eleventh is stopped at the scroller with a notice.
		SceneKit.Drag (inScroller (flower), new Vector3 (0f, -1f, 0f));
		Assert.Equal (10, book.CurrentDecorationsCountOnPage ());
		Assert.Equal (2, flower.numPlaceable);
		Assert.True (scene.ui.IsPopupInStack ("NotifyDecorationsPopup"));
		Assert.True (Within (5f, () => scene.ui.FrontPopup == null));

		// The star, held, follows the finger on the page; dragged off the page it goes back to the scroller.
		StickerDecoration.PlacedDecoration[] placed = null;
		star.GetPlacedDecorations ("deck1", 0, ref placed);
		Vector2 before = placed[0].position;
		SceneKit.Drag (new Vector3 (-2f, 2f, 0f), new Vector3 (1f, -1.5f, 0f), 6);
		Assert.Equal (1, star.GetPlacedDecorations ("deck1", 0, ref placed));
		Assert.True ((placed[0].position - before - new Vector2 (3f, -3.5f)).magnitude < 0.02f);
		SceneKit.Drag (new Vector3 (1f, -1.5f, 0f), new Vector3 (1f, -4.8f, 0f), 6);
		Assert.Equal (0, star.GetPlacedDecorations ("deck1", 0, ref placed));
		Assert.Equal (1, star.numPlaceable);
		Assert.Equal (9, book.CurrentDecorationsCountOnPage ());
		NoErrors ();
	}

	[Fact]
	public void DecorationsPlacedInTheBookAreThereAgainAfterTheAppQuits ()
	{
		StickerDecoration star = Decorations ().Find (d => d.id == "d1_star");
		star.GiveToPlayer ();
		Tap ("StickerBookButton");
		OpenDeck ("deck1");
		SceneKit.Drag (Array.Find (book.decorationsScroller.GetComponentsInChildren<UIStickerDecoration> (), d => d.decoration == star).transform.position, new Vector3 (-2f, 2f, 0f));
		Assert.Equal (1, book.CurrentDecorationsCountOnPage ());
		Tap ("BackButton");
		Tap ("BackButton");
		EngineLoop.SendApplicationQuit ();

		Start ();
		book = scene.uiRoot.GetComponentsInChildren<UIStickerBookPage> (true)[0];
		Tap ("StickerBookButton");
		OpenDeck ("deck1");
		Assert.Equal (1, book.CurrentDecorationsCountOnPage ());
		NoErrors ();
	}

	[Fact]
	public void BrowsesTheDecksAndTheirPages ()
	{
		Tap ("StickerBookButton");
		UIStickerIndexObject[] rows = UnityEngine.Object.FindObjectsOfType<UIStickerIndexObject> ();
		Assert.Equal (new[] { "By the sea", "In the garden" }, Array.ConvertAll (rows, r => r.tfName.text).OrderBy (n => n).ToArray ());

		OpenDeck ("deck1");
		Vector3 right = new Vector3 (1.5f, 0.5f, 0f), left = new Vector3 (-1.5f, 0.5f, 0f);
		// Right to left turns forward, past the deck's last page into the next deck; left to right turns back.
		SceneKit.Swipe (right, left);
		Assert.True (OnPage ("deck1", 1));
		SceneKit.Swipe (right, left);
		Assert.True (Within (2f, () => OnPage ("deck2", 0)));
		SceneKit.Swipe (left, right);
		Assert.True (Within (2f, () => OnPage ("deck1", 1)));

		Tap ("BackButton");
		Assert.True (book.indexObject.activeInHierarchy);
		OpenDeck ("deck2");
		Tap ("BackButton");
		Tap ("BackButton");
		Assert.Equal ("StartPage", scene.ui.ActivePageName);
		NoErrors ();
	}

	[Fact]
	public void PacksDealFromThePagesReachedMissingStickersFirstWhenBoughtAndNoCardTwice ()
	{
		OwnStickersBut ("d1_snail", "d2_shell", "d2_mermaid");
		StrawberryStickersManager stickers = StrawberryStickersManager.Instance;
		Func<List<Sticker>, string[]> ids = list => list.Select (s => s.id).OrderBy (id => id).ToArray ();

		// A bought pack's stickers are the missing ones while there are some.
		List<Sticker> picked = new List<Sticker> ();
		stickers.PickStickers (2, false, true, picked);
		Assert.Equal (new[] { "d1_snail", "d2_shell" }, ids (picked));
		picked.Clear ();
		stickers.PickStickers (1, true, true, picked);
		Assert.Equal ("d2_mermaid", picked[0].id);

		// Any pack's come from each deck's pages up to its first one with a missing sticker, each another.
		picked.Clear ();
		stickers.PickStickers (6, false, false, picked);
		Assert.Equal (new[] { "d1_ladybug", "d1_snail", "d2_boat", "d2_bone", "d2_puppy", "d2_shell" }, ids (picked));

		List<StickerDecoration> decorations = new List<StickerDecoration> ();
		stickers.PickDecorations (5, decorations);
		Assert.Equal (5, decorations.Distinct ().Count ());
	}
}
