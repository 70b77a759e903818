/*
 * Shows one deck entry in a sticker index: a button, a name label, a plant sprite and a progress
 * bar for how many of the deck's stickers are owned. Awake caches the progress bar's children and
 * its full width. SetState then sets visibility and colors for the chosen state and always ends by
 * recomputing the bar from deck, which must be assigned before the bar can show anything.
 */
using UnityEngine;

public class UIStickerIndexObject : MonoBehaviour {

	public enum IndexElemStates
	{
		Normal,
		Selected,
		Disabled,
		Loading,
    }

	public UIButton btElement;
	public UITextField tfName;
	public SpriteRenderer icon;
	public SpriteRenderer plant;
    public GameObject notification;
	public GameObject loading;

    [System.NonSerialized]public TorroVex.Stickers.Deck deck;

	protected GameObject progressBar;
	protected GameObject activeBarBG;
	protected GameObject normalBarBG;
	protected UINineSlice barFill;
	protected UINineSlice barBG;
	/// <summary>
	/// Full width of the bar background, read once in Awake; the fill width is scaled against it.
	/// </summary>
	protected float barTotalWidth;

	protected IndexElemStates indexElemState;

	protected Color plantNormalColor = new Color(0.7059f, 0.5686f, 0.3529f);
	protected Color plantSelectedColor = new Color(0.4823f, 0.3647f, 0.3529f);
	protected Color plantDisabledColor = new Color(0.8667f, 0.7255f, 0.5490f);

	protected Color barFillNormalColor = new Color(0.8980f, 0.2706f, 0.4745f);
	protected Color barFillSelectedColor = new Color(0.4823f, 0.2235f, 0.1019f);

	protected Color barBGNormalColor = new Color(0.8313f, 0.7058f, 0.5254f);
	protected Color barBGSelectedColor = new Color(0.8313f, 0.7058f, 0.5254f);
	
	protected float firstStickerFixedBarWidth = 0.5f;

	// Use this for initialization
	void Awake()
	{
		progressBar = transform.FindChild("ProgressBar").gameObject;
		activeBarBG = transform.FindChild("ProgressBar/BgSelected").gameObject;
		normalBarBG = transform.FindChild("ProgressBar/BgNormal").gameObject;
		barFill = transform.FindChild("ProgressBar/BarFill").GetComponent<UINineSlice>();
		barBG = transform.FindChild("ProgressBar/BarBG").GetComponent<UINineSlice>();

		barTotalWidth = barBG.width;

		barFill.gameObject.SetActive(false);
		activeBarBG.SetActive(false);
        notification.SetActive(false);
		loading.SetActive(false);
	}

	public void SetState(IndexElemStates state)
	{
		indexElemState = state;

        // Every state starts from the same baseline: notification, label and loading hidden, and
        // the progress bar shown. The cases below only override this baseline.
        notification.SetActive(false);
		tfName.gameObject.SetActive(false);
		loading.SetActive(false);
		progressBar.gameObject.SetActive(true);

		switch(state)
		{
			case IndexElemStates.Normal:
				barFill.color = barFillNormalColor;
				barFill.ApplyParameters();
				barBG.color = barBGNormalColor;
				barBG.ApplyParameters();

				normalBarBG.SetActive(true);
				activeBarBG.SetActive(false);
				tfName.gameObject.SetActive(true);
				plant.color = plantNormalColor;
				tfName.color = plantSelectedColor;
				tfName.ApplyParameters();
				break;
			case IndexElemStates.Selected:
				barFill.color = barFillSelectedColor;
				barFill.ApplyParameters();
				barBG.color = barBGSelectedColor;
				barBG.ApplyParameters();

				normalBarBG.SetActive(false);
				activeBarBG.SetActive(true);
				tfName.gameObject.SetActive(true);
				tfName.color = Color.white;
				tfName.ApplyParameters();
				plant.color = plantSelectedColor;
				break;
			// Disabled and Loading look the same: the bar gives way to the loading object and the
			// button is set to Disable. Normal and Selected leave btElement.State untouched.
			case IndexElemStates.Disabled:
				progressBar.SetActive(false);
				loading.SetActive(true);
				tfName.gameObject.SetActive(false);
				plant.color = plantDisabledColor;
				btElement.State = UIButton.StateType.Disable;
				break;
			case IndexElemStates.Loading:
				progressBar.SetActive(false);
				loading.SetActive(true);
				tfName.gameObject.SetActive(false);
				plant.color = plantDisabledColor;
				btElement.State = UIButton.StateType.Disable;
				break;
		}
		UpdateIndexStickerBar();
	}

	public IndexElemStates GetState() { return indexElemState;}

	public void UpdateIndexStickerBar()
	{
		if (deck == null) {
			return;
		}

		int ownedPageStickers = 0;
		int wholePageStickers = 0;

			// Only element 0 of each page is read, so every page must return at least one sticker.
			for (int i=0; i<deck.pagesCount; ++i ) {

				wholePageStickers += deck.GetStickersByPage(i)[0].totalStickersInpage;
				ownedPageStickers += deck.GetStickersByPage(i)[0].ownedStickersInPage;
			}

		// Replaces the field's 0.5 default on every call, so one owned sticker always fills 3 of
		// the bar's units.
		firstStickerFixedBarWidth = 3;

		barFill.gameObject.SetActive(ownedPageStickers > 0);

		// activeInHierarchy stays false while progressBar itself is hidden (Disabled, Loading), so
		// the width is recomputed only when the bar is visible.
		if(barFill.gameObject.activeInHierarchy)
		{
			// The first owned sticker maps to 3 units and the rest share the remaining units
			// linearly, floored, then scaled by barTotalWidth / whole. With 10 in total: 1 owned
			// gives 3 units (30%), 5 owned gives 3+floor(4*7/9)=6 (60%), 10 owned gives 3+7=10
			// (100%).
			barFill.width = (firstStickerFixedBarWidth + Mathf.FloorToInt((ownedPageStickers-1) * (wholePageStickers - firstStickerFixedBarWidth) / (wholePageStickers - 1) )) * (barTotalWidth )/ wholePageStickers;
			barFill.ApplyParameters();
		}

	}

	/// <summary>
	/// Selecting the button shows the Selected look; releasing it returns to Normal.
	/// </summary>
	void Signal_OnButtonSelected( UIButton button )
	{
		SetState(IndexElemStates.Selected);
	}

	void Signal_OnButtonRelease( UIButton button )
	{
		SetState(IndexElemStates.Normal);
	}
}
