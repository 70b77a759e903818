/*
 * Models one sticker-book deck loaded from Unity Resources under "stickerbook/<id>/". Create reads
 * only the id, and LoadResources then parses the deck's "desc" XML into stickers, decorations and
 * per-page buckets before loading the icon. CreatePages parses the same XML again to attach UI
 * components to an instantiated "pages" prefab, so it needs the sticker table from LoadResources.
 * Decoration sprites are cut from a shared atlas, either in bulk by LoadDecorations and
 * UnloadDecorations or one at a time by LoadDecoration. Query methods filter stickers by
 * ownership, kind and page bitmask.
 */
using DALTETEC.Audio;
using DALTETEC.Core;
using DALTETEC.Environment;
using DALTETEC.Game;
using DALTETEC.Localization;
using DALTETEC.UI;
using DALTETEC.XML;
using TorroVex;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TorroVex.Stickers
{
public class Deck
{
    /// <summary>
    /// Bit flags for GetAllStickers; All is zero, so it sets no bit and both Owned/NotOwned and
    /// Simple/Special are filled in by the filter.
    /// </summary>
    [System.Flags]
    public enum GetStickersFlags {
        All = 0,
        Owned = 1<<0,
        NotOwned = 1<<1,
        Simple = 1<<2,
        Special = 1<<3
    };

    Dictionary<string, Sticker> stickersById = new Dictionary<string, Sticker>();
    Dictionary<string, StickerDecoration> decorationsById = new Dictionary<string, StickerDecoration>();
    string iconSpriteName = null;
    Sprite iconSprite = null;
    Rect stickerRect;
    /// <summary>
    /// One list per page, indexed by the sticker's pageIndex; it is built in LoadDataFromXml and
    /// stays null until then.
    /// </summary>
    List<Sticker>[] stickersByPage = null;
    UIDeckPagesRoot pagesRoot = null;
    bool loading = false;

    /// <summary>
    /// Neighbouring decks, public and never assigned in this class.
    /// </summary>
    public Deck prev = null;
    public Deck next = null;

    public string id { get; internal set; }
    public string resourcesPath { get; internal set; }
    public string title { get; internal set; }
    public int pagesCount { get; internal set; }
    /// <summary>
    /// ReadFromXML sets loading to true and leaves title empty, so a new deck only reports done
    /// after LoadResources has finished.
    /// </summary>
    public bool isDone { get { return !string.IsNullOrEmpty(title) && !loading; } }
    public bool isLoading { get { return loading; } }
    public Sprite icon { get { return iconSprite; } }

    //------------------------------------------------------------------------//
    // CREATION&DESTRUCTION													  //
    //------------------------------------------------------------------------//
    internal void ReadFromXML(XMLNode xmlNode) {
        id = xmlNode.GetAttributeAsString("id");
        resourcesPath = "stickerbook/" + id + "/";
        pagesCount = 0;
        loading = true;
    }
    /// <summary>
    /// Only direct children tagged "page" or "decorations" are visited, and other tags are skipped;
    /// every child of a page goes to stickerAction whatever its tag. The page begin action runs
    /// before the page's stickers and the end action after them.
    /// </summary>
    void TraverseXml(XMLNode xmlRoot, System.Action<XMLNode> pageActionBegin, System.Action<XMLNode> stickerAction, System.Action<XMLNode> pageActionEnd, System.Action<XMLNode> decorationAction) {
        foreach (XMLNode node in xmlRoot.children) {
            if (node.tagName.Equals("page")) {
                pageActionBegin(node);
                foreach (XMLNode child in node.children) {
                    stickerAction(child);
                }
                pageActionEnd(node);
            } else if (decorationAction != null && node.tagName.Equals("decorations")) {
                foreach (XMLNode child in node.children) {
                    decorationAction(child);
                }
            }
        }
    }
    /// <summary>
    /// Passes null for decorations, so "decorations" nodes are ignored in this overload.
    /// </summary>
    void TraverseXml(XMLNode xmlRoot, System.Action<XMLNode> pageActionBegin, System.Action<XMLNode> stickerAction, System.Action<XMLNode> pageActionEnd) {
        TraverseXml(xmlRoot, pageActionBegin, stickerAction, pageActionEnd, null);
    }
    void LoadDataFromXml(string descXml) {
        stickersById.Clear();
        decorationsById.Clear();
        pagesCount = 0;
        int pagesCounter = 0;
        XMLReader reader = new XMLReader();
        // Uses the first child of the parsed document as the deck root.
        XMLNode root = reader.read(descXml).children[0] as XMLNode;
        title = root.GetAttributeAsString("title");
        iconSpriteName = root.GetAttributeAsString("icon");
        // pagesCounter grows only at page end, so stickers on the first page get pageIndex 0 and
        // stickers on the second page get 1.
        TraverseXml(root,
        xmlPage => {
            // pagesCount is counted at page begin and ends equal to pagesCounter.
            pagesCount++;
        },
        xmlSticker => {
            Sticker s = new Sticker();
            s.id = xmlSticker.GetAttributeAsString("id");
            s.deckId = id;
            s.pageIndex = pagesCounter;
            s.isSpecial = xmlSticker.GetAttributeAsBool("special", false);
            // A sticker without "sticker_rect" gets an all-zero Rect; the Vector4 maps to x, y,
            // width and height.
            if (xmlSticker.HasAttribute("sticker_rect")) {
                Vector4 v = xmlSticker.GetAttributeAsVector4("sticker_rect");
                s.stickerRect = new Rect(v.x, v.y, v.z, v.w);
            } else {
                s.stickerRect = new Rect();
            }
            s.LoadData();
            // Dictionary.Add throws on a repeated id, so sticker ids must be unique within the
            // deck.
            stickersById.Add(s.id, s);
        },
        xmlPage => {
            pagesCounter++;
        },
        xmlDecoration => {
            StickerDecoration d = new StickerDecoration();
            d.id = xmlDecoration.GetAttributeAsString("id");
            d.deckId = id;
            d.sprite = null;
            d.LoadData();
            decorationsById.Add(d.id, d);
        });

        // initialize stickers by page
        stickersByPage = new List<Sticker>[pagesCounter];
        // Each page bucket scans every sticker, so this costs pages × stickers. Owned state is
        // read once here, and ReloadData updates the totals later.
        for (int i = 0; i < pagesCounter; i++) {
            stickersByPage[i] = new List<Sticker>();
            int totalStickers = 0;
            int missingStickers = 0;
            foreach (Sticker s in stickersById.Values) {
                if (i == s.pageIndex) {
                    stickersByPage[i].Add(s);
                    totalStickers++;
                    if (!s.owned) {
                        missingStickers++;
                    }
                }
            }
            foreach (Sticker s in stickersByPage[i]) {
                s.totalStickersInpage = totalStickers;
                s.missingStickersInpage = missingStickers;
            }
        }
    }
    /// <summary>
    /// Needs pagesRoot set and stickersById filled by LoadDataFromXml, because the sticker lookup
    /// by id throws for an unknown id.
    /// </summary>
    void FillPagesRootFromXml(string descXml) {
        Transform trRoot = pagesRoot.GetComponent<Transform>();
        List<UIDeckPage> pages = new List<UIDeckPage>();
        List<UIDeckSticker> stickers = new List<UIDeckSticker>();
        UIDeckPage lastPage = null;
        XMLReader reader = new XMLReader();
        XMLNode root = reader.read(descXml).children[0] as XMLNode;
        TraverseXml(root,
        xmlPage => { //begin page
            Transform trPage = trRoot.FindChild(xmlPage.GetAttributeAsString("path"));
            lastPage = trPage.gameObject.AddComponent<UIDeckPage>();
        },
        xmlSticker => {	//sticker
            Transform trPage = lastPage.transform;
            Transform trSticker = trPage.FindChild(xmlSticker.GetAttributeAsString("path"));
            UIDeckSticker uiSticker = trSticker.gameObject.AddComponent<UIDeckSticker>();
            uiSticker.sticker = stickersById[xmlSticker.GetAttributeAsString("id")];
            uiSticker.missingColor = xmlSticker.GetAttributeAsVector4("missingColor");
            string qpath = xmlSticker.GetAttributeAsString("questionMarkPath");
            // The question-mark object is looked up under the page transform, not under the
            // sticker's transform.
            uiSticker.questionMark = qpath == null ? null : trPage.FindChild(qpath).gameObject;
            stickers.Add(uiSticker);
        },
        xmlPage => { //end page
            // ToArray copies the shared list before Clear reuses it for the next page.
            lastPage.stickers = stickers.ToArray();
            stickers.Clear();
            pages.Add(lastPage);
            lastPage = null;
        });
        pagesRoot.pages = pages.ToArray();
    }
    /// <summary>
    /// The desc XML must be parsed before the icon request, because iconSpriteName comes from the
    /// root's "icon" attribute.
    /// </summary>
    public IEnumerator LoadResources() {
        loading = true;
        ResourceRequest descReq = Resources.LoadAsync(resourcesPath + "desc", typeof(TextAsset));
        yield return descReq;
        string descXml = (descReq.asset as TextAsset).text;
        LoadDataFromXml(descXml);
        ResourceRequest iconReq = Resources.LoadAsync(resourcesPath + iconSpriteName, typeof(Sprite));
        yield return iconReq;
        iconSprite = iconReq.asset as Sprite;
        loading = false;
    }
    /// <summary>
    /// Does nothing when the deck has no decorations. Otherwise it loads the atlas texture and the
    /// rect data, then cuts a normal sprite and a ghost sprite for each decoration.
    /// </summary>
    public IEnumerator LoadDecorations() {
        if (decorationsById.Count == 0) {
            yield break;
        }
        ResourceRequest atlasReq = Resources.LoadAsync(resourcesPath + "decorations_atlas", typeof(Texture2D));
        yield return atlasReq;
        Texture2D atlas = atlasReq.asset as Texture2D;

        ResourceRequest decoDataReq = Resources.LoadAsync(resourcesPath + "decorations_data", typeof(StickerDecorationsData));
        yield return decoDataReq;
        StickerDecorationsData decoData = decoDataReq.asset as StickerDecorationsData;

        foreach (StickerDecoration d in decorationsById.Values) {
            // Sprites use a centre pivot and 100 pixels per unit; the ghost rect is keyed by id
            // plus "_gh", so "d1" reads "d1_gh".
            d.sprite = Sprite.Create(atlas, decoData.GetRect(d.id), new Vector2(0.5f, 0.5f), 100f);
            d.ghostSprite = Sprite.Create(atlas, decoData.GetRect(d.id + "_gh"), new Vector2(0.5f, 0.5f), 100f);
        }
        decoData = null;
    }
    public void UnloadDecorations() {
        if (decorationsById.Count == 0) {
            return;
        }
        // Every decoration sprite is cut from the same atlas, so the texture of the first sprite
        // found is unloaded once, before the sprites that reference it are destroyed.
        bool unloadAtlas = true;
        foreach (StickerDecoration d in decorationsById.Values) {
            if (unloadAtlas && d.sprite != null) {
                Resources.UnloadAsset(d.sprite.texture);
                unloadAtlas = false;
            }
            if (d.sprite != null) {
                GameObject.DestroyImmediate(d.sprite);
                d.sprite = null;
            }
            if (d.ghostSprite != null) {
                GameObject.DestroyImmediate(d.ghostSprite);
                d.ghostSprite = null;
            }
        }
    }

    /// <summary>
    /// Hands the same persistent stream to each sticker and then to each decoration.
    /// </summary>
    public void SaveData(StreamedPersistentData syncData) {
        foreach (Sticker s in stickersById.Values) {
            s.SaveData(syncData);
        }
        foreach (StickerDecoration d in decorationsById.Values) {
            d.SaveData(syncData);
        }
    }
    /// <summary>
    /// Refreshes ownership from saved data, then recomputes each page's total and missing counts,
    /// because owned may have changed. It relies on stickersByPage from LoadDataFromXml.
    /// </summary>
    public void ReloadData() {
        foreach (Sticker s in stickersById.Values) {
            s.ReloadData();
        }
        foreach (StickerDecoration d in decorationsById.Values) {
            d.ReloadData();
        }
        for (int i = 0; i < pagesCount; i++) {
            int totalStickers = 0;
            int missingStickers = 0;
            foreach (Sticker s in stickersById.Values) {
                if (i == s.pageIndex) {
                    totalStickers++;
                    if (!s.owned) {
                        missingStickers++;
                    }
                }
            }
            foreach (Sticker s in stickersByPage[i]) {
                s.totalStickersInpage = totalStickers;
                s.missingStickersInpage = missingStickers;
            }
        }
    }

    //------------------------------------------------------------------------//
    // ASYNC PAGE LOAD/UNLOAD												  //
    //------------------------------------------------------------------------//
    public IEnumerator CreatePages(bool unloadUnusedResources) {
        // The desc XML is loaded again here instead of being cached from LoadResources.
        ResourceRequest descReq = Resources.LoadAsync(resourcesPath + "desc", typeof(TextAsset));
        yield return descReq;
        string descXml = (descReq.asset as TextAsset).text;
        ResourceRequest pagesRootReq = Resources.LoadAsync(resourcesPath + "pages", typeof(GameObject));
        yield return pagesRootReq;
        // The instantiated copy of the prefab gets the pages-root component, and
        // FillPagesRootFromXml attaches page and sticker components under it before
        // InitializePages runs.
        GameObject pages = GameObject.Instantiate(pagesRootReq.asset) as GameObject;
        pagesRoot = pages.AddComponent<UIDeckPagesRoot>();
        FillPagesRootFromXml(descXml);
        pagesRoot.InitializePages();
        if (unloadUnusedResources) {
            // Optionally yields the unload operation, so the coroutine ends only after unused
            // assets are released.
            yield return Resources.UnloadUnusedAssets();
        }
    }
    public UIDeckPagesRoot GetPagesRoot() {
        return pagesRoot;
    }
    public void DestroyPages() {
        // Requires pages from CreatePages; pagesRoot is null before that call and after this one,
        // so calling this twice throws.
        GameObject.DestroyImmediate(pagesRoot.gameObject, true);
        pagesRoot = null;
    }
    //------------------------------------------------------------------------//
    // SYNC PAGE LOAD/UNLOAD												  //
    //------------------------------------------------------------------------//
    public Sprite LoadSprite(Sticker sticker) {
        // Builds a path such as "stickerbook/animals/page2/cat" for the sticker "cat" on page 2 of
        // deck "animals", and loads it synchronously.
        return Resources.Load(resourcesPath + "page" + sticker.pageIndex + "/" + sticker.id, typeof(Sprite)) as Sprite;
    }
    public Sprite LoadDecoration(StickerDecoration decoration) {
        // A sprite already cut by LoadDecorations is returned as it is.
        if (decoration.sprite != null) {
            return decoration.sprite;
        }
        // Otherwise a new sprite is created synchronously and not stored on the decoration, so the
        // caller keeps it.
        Texture2D atlas = Resources.Load(resourcesPath + "decorations_atlas", typeof(Texture2D)) as Texture2D;
        StickerDecorationsData decoData = Resources.Load(resourcesPath + "decorations_data", typeof(StickerDecorationsData)) as StickerDecorationsData;
        return Sprite.Create(atlas, decoData.GetRect(decoration.id), new Vector2(0.5f, 0.5f), 100f);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it first.
    /// </summary>
    public void GetAllDecorations(List<StickerDecoration> decorations) {
        foreach (StickerDecoration d in decorationsById.Values) {
            decorations.Add(d);
        }
    }
    public int GetMaxSortingOrderOffset(string deckId, int pageIndex) {
        // Starts at -1, so a deck without decorations returns -1.
        int ret = -1;
        foreach (StickerDecoration d in decorationsById.Values) {
            ret = Mathf.Max(ret, d.GetMaxSortingOrderOffset(deckId, pageIndex));
        }
        return ret;
    }
    public void OnDecorationRemoved(string deckId, int pageIndex, int sortingOrderOffset) {
        foreach (StickerDecoration d in decorationsById.Values) {
            d.OnDecorationRemoved(deckId, pageIndex, sortingOrderOffset);
        }
    }
    /// <summary>
    /// An empty ownership group or kind group in flags means both options of that group. For
    /// example, passing only Special yields every special sticker, owned or not. When stickers is
    /// null, only the count is returned.
    /// </summary>
    public int GetAllStickers(List<Sticker> stickers, GetStickersFlags flags, int pagesMask) {
        if ((flags & (GetStickersFlags.Owned | GetStickersFlags.NotOwned)) == 0) {
            flags |= GetStickersFlags.Owned | GetStickersFlags.NotOwned;
        }
        if ((flags & (GetStickersFlags.Simple | GetStickersFlags.Special)) == 0) {
            flags |= GetStickersFlags.Simple | GetStickersFlags.Special;
        }
        int count = 0;
        foreach (Sticker s in stickersById.Values) {
            if (s.isSpecial) {
                if ((flags & GetStickersFlags.Special) == 0) {
                    continue;
                }
            } else {
                if ((flags & GetStickersFlags.Simple) == 0) {
                    continue;
                }
            }
            if (s.owned) {
                if ((flags & GetStickersFlags.Owned) == 0) {
                    continue;
                }
            } else {
                if ((flags & GetStickersFlags.NotOwned) == 0) {
                    continue;
                }
            }
            // The shift binds tighter than &, so this tests bit pageIndex of the mask. With mask 5
            // (binary 101), page 2 gives 4 and 5 gives 4 and is kept, while page 1 gives 2 and 5
            // gives 0 and is skipped.
            if ((1 << s.pageIndex & pagesMask) == 0) {
                continue;
            }
            if (stickers != null) {
                stickers.Add(s);
            }
            count++;
        }
        return count;
    }
    public int GetAllStickers(List<Sticker> stickers, GetStickersFlags flags) {
        // int.MaxValue sets bits 0 to 30, which selects pages 0 to 30.
        return GetAllStickers(stickers, flags, int.MaxValue);
    }
    public int GetAllStickers(List<Sticker> stickers) {
        return GetAllStickers(stickers, GetStickersFlags.All, int.MaxValue);
    }
    /// <summary>
    /// Returns the internal list itself, not a copy; an index outside 0..pagesCount-1 throws.
    /// </summary>
    public List<Sticker> GetStickersByPage(int pageIndex) {
        return stickersByPage[pageIndex];
    }

    //------------------------------------------------------------------------//
    // OTHER																  //
    //------------------------------------------------------------------------//
    public static Deck Create(XMLNode xmlNode) {
        Deck deck = new Deck();
        deck.ReadFromXML(xmlNode);
        return deck;
    }

    public bool PageCompletedPopupShown(int pageId) {
        // The key joins the deck id and page index, so deck "animals" page 3 reads
        // "animals_page3"; it defaults to false when the key is not set.
        return EncryptedPlayerPrefs.GetBool(id + "_page" + pageId, false);
    }
    
    public void SetPageCompletedPopupShown(int pageId) {
        EncryptedPlayerPrefs.SetBool(id + "_page" + pageId, true);
    }
}
}
