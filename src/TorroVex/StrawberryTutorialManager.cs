/*
 * Shows the tutorial hints for the cook lab, sticker and in-game tutorials, and records which
 * tutorials are finished. Each tutorial's active flag is loaded from EncryptedPlayerPrefs in Awake
 * and OnReloadData. StartTutorialAction places the hand, line or arrow objects and sets the timing
 * fields, and Update then animates the hand each frame on UI time as a tap pulse or a looping
 * drag. Cake part changes move the cook lab sequence along until FinishTutorial. The finish
 * methods start timers that Update later turns into popups.
 */
global using StrawberryTutorialManager = TorroVex.StrawberryTutorialManager;
using System;

using DALTETEC.Currency;

using UnityEngine;

namespace TorroVex
{
	[AddComponentMenu("TorroVex/Managers/StrawberryTutorialManager")]
	public class StrawberryTutorialManager : Manager<StrawberryTutorialManager>
	{
		/*	Tutorial Types	*/
		public enum TutorialActions
		{
			None,
			TapCake,
			TapFrosting,
			TapPaper,
			DragDecoration,
			SwipeRight,
			SwipeLeft,
			SwipeUp,
			SwipeDown,
			TapCookbookCategory,
			TapCookbookCake,
			CutStickerPack,
			TapSticker,
			TapToAttach,
			DragStickerDecoration
		}

		/*	Const variables	*/
		protected TutorialActions[] cookLabActions = new TutorialActions[]
		{
			TutorialActions.TapFrosting,
			TutorialActions.TapPaper,
			TutorialActions.DragDecoration
		};

		/// <summary>
		/// Defaults here are overwritten by StartTutorialAction on every action.
		/// </summary>
		protected float startTapScale = 0.8f;
		protected float endTapScale = 1f;

		/// <summary>
		/// A value of -1 means no timer is running. The tap pulse only restarts its cycle while
		/// tapTimer is positive.
		/// </summary>
		protected float tapTimer = -1f;
		protected float dragTimer = -1f;

		/// <summary>
		/// A negative startDragTime turns off the drag loop in UpdateDrag. dragInterval is the
		/// length of one sweep from start to end.
		/// </summary>
		protected float startDragTime = -1f;
		protected float dragInterval = 2f;
		/// <summary>
		/// A positive endTutorialTimer means the in-game good-luck popup is waiting. Update fires
		/// it 1 s later.
		/// </summary>
		protected float endTutorialTimer = -1f;

		protected float startBlinkTime = -1f;
		protected float blinkScale = 1f;

		protected float startScale = 0.9f;
		protected float scaleChange = 0.15f;
		protected float blinkInterval = 0.3f;

		/*	Public variables	*/
		public bool tutorialFinished = false;
		[NonSerialized]
		public bool firstTimeTutorial = true;
		public bool ingameTutorialActive = true;

		public bool cooklabTutorialActive = true;

		public bool stickerTutorialActive = true;

		public GameObject handPrefab;
		public GameObject linePrefab;
		public GameObject arrowPrefab;
		public GameObject arrowKeysPrefab;

		public bool canShowDailyAfterTutorial = true;

		/*	Protected variables	*/
		protected TutorialActions[] currentTutorialActions;
		/// <summary>
		/// Index into currentTutorialActions. It points at the step now shown, and GoToNextStep
		/// increments it before starting the next one.
		/// </summary>
		protected int currentTutorialStep;
		protected TutorialActions currentAction;
		protected GameObject hand;
		protected GameObject line;
		protected GameObject arrow;

		protected Vector3 startHandScale;

		protected Vector3 startDragPos;
		protected Vector3 endDragPos;

		protected Vector2 arrowDim;
		protected Vector3 uiScale;

		protected bool haveToTap = false;
		protected StrawberryRecipesManager recipesManager;

		protected GameObject arrowsKeys;

		protected float tapScaleTime = 0.6f;

		protected Transform blinkTarget;

		protected float endOfStickersTutorialTimer = -1f;

		//Public methods

		public void ShowDailyAfterTutorial()
		{
			canShowDailyAfterTutorial = true;
			
			// Stored as 1 means true. This is the reverse of the tutorial keys, where 1 means
			// finished.
			EncryptedPlayerPrefs.SetInt("canShowDailyAfterTutorial", 1);
		}
		
		public void ShowStickerTutorial()
		{
			if(stickerTutorialActive)
				StartTutorialAction(TutorialActions.CutStickerPack);
		}

		public void HideIngameTutorial()
		{
			if(null != hand)
			hand.SetActive(false);

			if(null != arrow)
			arrow.SetActive(false);
		}
		
		public void ShowIngameTutorial()
		{
			if(null != hand)
			hand.SetActive(true);

			if(null != arrow)
			arrow.SetActive(true);
		}

		/// <summary>
		/// The hand is created on first use and then reused, so later actions move the same object.
		/// Its scale is reset to the UI balance scaling each time, and callers that need another
		/// size set it after this call.
		/// </summary>
		public void PlaceHand(Vector3 pos)
		{
			if(null == hand)
			{
				hand = Instantiate(handPrefab) as GameObject;
			}

			hand.transform.position = pos;
			hand.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Balance);
		}

		public void PlaceDirectionLine(Vector3 pos, Vector3 angle)
		{
			if(null == line)
			{
				line = Instantiate(linePrefab) as GameObject;
			}
			line.transform.position = pos;
			line.transform.eulerAngles = angle;
			line.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Balance);
		}
		
		public void PlaceArrow(Vector3 pos, Vector3 orientation)
		{
			if(null == arrow)
			{
				arrow = Instantiate(arrowPrefab) as GameObject;
			}
			
			arrow.transform.position = pos;
			arrow.transform.eulerAngles = orientation;
			arrow.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Balance);
			
			// Caches the sprite's size. The swipe cases read arrowDim before calling PlaceArrow,
			// so they get the size from the previous arrow, or zero before any arrow has been
			// placed.
			SpriteRenderer sprite = arrow.GetComponent<SpriteRenderer>();
			
			Bounds bounds = sprite.sprite.bounds;
			arrowDim = bounds.size; 
		}

		public void PlaceArrowKeys(Vector3 pos)
		{
			if(null == arrowsKeys)
			{
				arrowsKeys = Instantiate(arrowKeysPrefab) as GameObject;
			}

			arrowsKeys.transform.position = pos;
			arrowsKeys.transform.localScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Balance);
		}

		public void RemoveTutorialElements()
		{
			if(null != hand)
				Destroy(hand);

			if(null != arrow)
				Destroy(arrow);

			if(null != line)
				Destroy(line);

			// Destroy only marks the objects, so the fields are nulled too. This makes the next
			// Place call create fresh objects and makes UpdateTap and UpdateDrag stop.
			hand = null;
			arrow = null;
			line = null;
		}

		public void StartTutorialAction(TutorialActions action)
		{
			StartTutorialAction(action, Vector3.zero, Vector3.zero);
		}

		public void StartTutorialAction(TutorialActions action, Vector3 startPosition, Vector3 endPosition)
		{
			switch(action)
			{
				case TutorialActions.DragDecoration:
					// DragDecoration is the last cook lab step, so reaching it reports the "cake"
					// tutorial.
					StrawberryOmniataManager.Instance.TrackTutorial("cake");
				break;
			}

			uiScale = UIManager.Instance.GetScaling(UILayoutAndScaling.ScalingType.Balance);

			// Every tweakable parameter goes back to its default before the switch. Otherwise one
			// action's values, such as TapToAttach's 0.25 s tap time, would carry into the next.
			// startDragTime -1 leaves the drag loop off unless a case starts it.
			Vector3 startPos = startPosition;
			Vector3 endPos = endPosition;
			startTapScale = 0.8f;
			endTapScale = 1f;
			startDragTime = -1f;
			dragInterval = 0f;

			haveToTap = false;

			startScale = 0.9f;
			scaleChange = 0.15f;
			blinkInterval = 0.3f;

			tapScaleTime = 0.6f;

			const int staticsOverSticker = 65;
			int handSortingOrder = 22;
			
			switch(action)
			{
				case TutorialActions.CutStickerPack:
					{
						// Hardcoded coordinates
						startPos = new Vector3 ( -1.1f, 1.91f, 0f );
						endPos = new Vector3 (  1.4f,  1.35f, 0f );
						PlaceHand(startPos);
						SetDragPositions(startPos, endPos);
						
						PlaceDirectionLine (startPos, Vector3.forward * -12f);
						line.transform.localScale = Vector3.one * 0.85f;
						
						// Overrides the balance scaling that PlaceHand just applied.
						hand.transform.localScale = Vector3.one * 0.6f;
						
						dragInterval = 2f;
						startDragTime = UIManager.Instance.UITimeSource.TotalTime;
					}
						break;
				case TutorialActions.TapSticker:
					{
						startTapScale = 0.5f;
						endTapScale = 0.6f;
						
						// The hand sits 0.2 above and 0.5 to the right of the collect button,
						// found by its path under the active page.
						PlaceHand(UIManager.Instance.ActivePage.transform.FindChild("DownAnchor/btCollect").transform.position + 
						          Vector3.up * 0.2f + 
						          Vector3.right * 0.5f);
						
						hand.transform.eulerAngles = Vector3.forward * 20f;
						hand.transform.localScale = Vector3.one * startTapScale;
						
						haveToTap = true;
					}
						break;
				case TutorialActions.TapToAttach:
					{
						// Only this action raises the hand's sorting order, from 22 to 65, so it
						// draws above the sticker.
						handSortingOrder = staticsOverSticker;
						
						startTapScale = 0.5f;
						endTapScale = 0.6f;
						
						tapScaleTime = 0.25f;
						
						PlaceHand(startPos);
						haveToTap = true;
						
						hand.GetComponent<SpriteRenderer>().sortingOrder = handSortingOrder;
					}
						break;
				case TutorialActions.DragStickerDecoration:
					{
						SetDragPositions(startPos, endPos);
						
						PlaceHand(startPos);
						hand.transform.eulerAngles = Vector3.forward * 20f;
						hand.GetComponent<SpriteRenderer>().sortingOrder = 40;
						
						PlaceDirectionLine (startPos, Vector3.forward * 90f);
						dragInterval = 2f;
						startDragTime = UIManager.Instance.UITimeSource.TotalTime;
					}
						break;
				case TutorialActions.TapCookbookCake:
				{
					PlaceHand(UIManager.Instance.ActivePage.GetComponent<UICookBook>().tutorialPlaceholder.position);
					hand.transform.localScale = Vector3.one * startTapScale;
					
					haveToTap = true;
				}
					break;
				case TutorialActions.TapCookbookCategory:
				{
					// The button position is a Vector2. Adding the offset gives a Vector2 that
					// converts to a Vector3 with z = 0.
					PlaceHand(UIManager.Instance.ActivePage.GetComponent<UICookCategoriesPage>().GetCupcakeButtonPosition() + new Vector2( -0.76f, -0.48f ));
					tapTimer = UIManager.Instance.UITimeSource.TotalTime;
					
					haveToTap = true;
				}
					break;
				case TutorialActions.TapFrosting:
				{
					PlaceHand(recipesManager.GetCurrentRecipe().GetCenterPosition());
					tapTimer = UIManager.Instance.UITimeSource.TotalTime;
					
					haveToTap = true;
				}
					break;
				case TutorialActions.TapPaper:
				{
					// Places the hand 1.35 units below the recipe centre.
					PlaceHand(recipesManager.GetCurrentRecipe().GetCenterPosition() - new Vector3(0f, 1.35f));
					tapTimer = UIManager.Instance.UITimeSource.TotalTime;
					
					haveToTap = true;
				}
					break;
				case TutorialActions.DragDecoration:{
					recipesManager.GetCurrentRecipe().EnableDecorationsButtons();
					// The drag starts at the recipe's child named "decoration_1" and ends at the
					// recipe centre.
					startPos = recipesManager.GetCurrentRecipe().transform.FindChild("decoration_1").position;
					endPos = recipesManager.GetCurrentRecipe().GetCenterPosition();
					
					SetDragPositions(startPos, endPos);
								
					PlaceDirectionLine (startPos, Vector3.forward * 62f);
					dragInterval = 2f;
					startDragTime = UIManager.Instance.UITimeSource.TotalTime;
				}
					break;
				case TutorialActions.SwipeUp:
				{
					startPos = Vector3.up * 0.5f;
					// The end height scales with the UI. For example, uiScale.y 1.2 puts it at y =
					// 3.0.
					endPos = new Vector3(0f, 2.5f * uiScale.y, 0f);

					dragInterval = 1f;

					SetDragPositions(startPos, endPos);

					PlaceHand(startPos);
					PlaceArrow(startPos, Vector3.forward * 90f);
					startDragTime = UIManager.Instance.UITimeSource.TotalTime;
				}
					break;
				case TutorialActions.SwipeDown:
				{
					startPos = new Vector3(0f, 2.5f * uiScale.y, 0f);
					endPos = Vector3.up * 0.5f;

					dragInterval = 1f;

					SetDragPositions(startPos, endPos);
										
					PlaceHand(startPos);
					PlaceArrow(startPos, Vector3.forward * - 90f);
					startDragTime = UIManager.Instance.UITimeSource.TotalTime;
				}
					break;
				case TutorialActions.SwipeRight:
				{
					// The start is moved left by half the arrow width so the hand starts at the
					// arrow's tail. The end scales with the UI: uiScale.x 1.2 gives x = 1.8.
					startPos = new Vector3(0f - (arrowDim.x * 0.5f), 2f, 0f);
					endPos = new Vector3(1.5f * uiScale.x, 2f, 0);

					dragInterval = 1f;

					SetDragPositions(startPos, endPos);

					PlaceHand(startPos);
					PlaceArrow(startPos, Vector3.zero);
					startDragTime = UIManager.Instance.UITimeSource.TotalTime;
				}
					break;
				case TutorialActions.SwipeLeft:
				{
					startPos = new Vector3(0f + (arrowDim.x * 0.5f), 2f, 0f);
					endPos = new Vector3(-1.5f * uiScale.x, 2f, 0f); 
					
					dragInterval = 1f;

					SetDragPositions(startPos, endPos);

					PlaceHand(startPos);
					PlaceArrow(startPos, Vector3.forward * 180f);

					startDragTime = UIManager.Instance.UITimeSource.TotalTime;
				}
					break;
			}

			// DragDecoration places no hand of its own: it moves the tap hand of the step before,
			// back at full size. The other cases keep the hand scales set above.
			if(null != hand && TutorialActions.DragDecoration == action)
				hand.transform.localScale = Vector3.one;
			
			// CakePartChanged compares against currentAction to decide whether a cake change
			// completes the step.
			currentAction = action;
		}

		public void SetColorToKeys(Transform arrowsUsed)
		{
			SpriteRenderer[] keyRenderers = arrowsUsed.GetComponentsInChildren<SpriteRenderer>();
			foreach(SpriteRenderer arrowKey in keyRenderers)
			{
				arrowKey.color = Color.white;
				// All keys are reset to white first, so only the key whose parent has
				// blinkTarget's name stays tinted.
				if(arrowKey.transform.parent.name == blinkTarget.name)
					arrowKey.color = new Color(1f, 0.5f, 1f);
			}
		}

		public void SetDragPositions(Vector3 startPos, Vector3 endPos)
		{
			startDragPos = startPos;
			endDragPos = endPos;
		}

		public void CakePartChanged(UICakePart.Type partType)
		{
			// A cake change only moves the tutorial on when it matches the step being shown.
			// Frosting-type parts end TapFrosting, base-type parts end TapPaper, and a decoration
			// ends DragDecoration. Any other change does nothing.
			switch(partType)
			{
				case UICakePart.Type.Frosting:
				case UICakePart.Type.Ball1:
				case UICakePart.Type.Ball2:
				{
					if(TutorialActions.TapFrosting == currentAction)
					{
						GoToNextStep();
					}
				}
				break;
				case UICakePart.Type.Paper:
				case UICakePart.Type.Plate:
				case UICakePart.Type.Cup:
				{
					if(TutorialActions.TapPaper == currentAction)
					{
						GoToNextStep();
					}
				}
					break;
				case UICakePart.Type.Decoration:
				{
					if(TutorialActions.DragDecoration == currentAction)
					{
						GoToNextStep();
					}
				}
					break;
			}
		}

		public void ActionDone()
		{
			RemoveTutorialElements();
		}

		public void GiveTutorialPack()
		{
			// The flag makes the medium pack a one-time gift across sessions.
			if (!EncryptedPlayerPrefs.GetBool("tutorialMediumPackGiven", false))
			{
				EncryptedPlayerPrefs.SetBool("tutorialMediumPackGiven", true);
				StrawberryPersistentData.Instance.GiveStickerPack(StrawberryStickersManager.StickerPackType.Medium);
			}
		}

		// Private methods
		private void FinishTutorial()
		{
			RemoveTutorialElements();

			// Missions are cleared only during the first-ever run of the tutorials.
			if(firstTimeTutorial)
			{
				StrawberryMissions.Instance.ClearActiveMissions();
			}

			tutorialFinished = true;
			cooklabTutorialActive = false;
			currentTutorialStep = 0;

			// Writing 1 marks the cook lab as finished. Awake and OnReloadData read any positive
			// value as inactive.
			EncryptedPlayerPrefs.SetInt("cooklabTutorialActive", 1);
			EncryptedPlayerPrefs.SetInt("firstTimeTutorial", 1);
		}
		
		private void FinishIngameTutorial()
		{
			// Inputs stay off until Update shows the good-luck popup, 1 s of running time later.
			StrawberryGame.Instance.player.DisableAllInputs();
			endTutorialTimer = UIManager.Instance.UITimeSource.TotalTime;
			RemoveTutorialElements();

			ingameTutorialActive = false;
			EncryptedPlayerPrefs.SetInt("ingameTutorialActive", 1);
		}

		public void FinishStickerTutorial()
		{
			// The end popup is only scheduled when the sticker tutorial was still active, so
			// calling this again does not show it twice.
			if (stickerTutorialActive)
				endOfStickersTutorialTimer = UIManager.Instance.UITimeSource.TotalTime;

			Debug.Log ("endOfTutorialTimer: " + endOfStickersTutorialTimer + " EncryptedPlayerPrefs.GetInt('stickerTutorialActive', 0): " + EncryptedPlayerPrefs.GetInt("stickerTutorialActive", 0));

			StrawberryOmniataManager.Instance.TrackTutorial("stickers");
			
			RemoveTutorialElements();

			stickerTutorialActive = false;
			firstTimeTutorial = false;

			EncryptedPlayerPrefs.SetInt("stickerTutorialActive", 1);
			EncryptedPlayerPrefs.Save();
		}

		/// <summary>
		/// Method that enforce the sticker to be read as seen, if the player exits before the and of the tutorial
		/// </summary>
		public void ForceFinishStickerTutorialOnQuit()
		{
			// Only the stored flag is written; the in-memory state stays as it is.
			if (stickerTutorialActive)
			{
				EncryptedPlayerPrefs.SetInt("stickerTutorialActive", 1);
				EncryptedPlayerPrefs.Save();
			}
		}
		
		private void GoToNextStep()
		{
			// Walks cookLabActions in order. The first step, index 0, has to be started by the
			// caller, because this method increments before starting. With three actions: 0 → 1
			// (TapPaper) → 2 (DragDecoration) → 3, which equals Length and calls FinishTutorial.
			if(cooklabTutorialActive)
			{
				currentTutorialStep++;
				if(currentTutorialStep < currentTutorialActions.Length)
				{
					StartTutorialAction(currentTutorialActions[currentTutorialStep]);
				}
				else
				{
					FinishTutorial();
				}
			}
		}

		// Update methods
		private void UpdateTap(float now)
		{
			if(null == hand)
			{
				return;
			}

			if(!haveToTap)
			{
				return;
			}

			// The hand scale eases from startTapScale toward endTapScale over tapScaleTime, and
			// the clamp holds it at the end value after that. With 0.8→1 over 0.6 s, the hand
			// grows for 0.6 s and holds until 1.2 s, when tapTimer resets and it drops back to
			// 0.8.
			float scale = DALTETEC.Math.DALTETECEasing.EaseInOutSine(now - tapTimer, startTapScale, endTapScale - startTapScale, tapScaleTime);
			
			scale = Mathf.Clamp(scale, startTapScale, endTapScale);
			
			hand.transform.localScale = Vector3.one * scale;
			
			if(tapTimer > 0f)
			{
				if(now - tapTimer > tapScaleTime * 2)
				{
					tapTimer = now;
				}
			}
		}

		private void UpdateDrag(float now)
		{
			if(null == hand)
			{
				return;
			}

			if(startDragTime < 0)
			{
				return; // Action is not set
			}

			// diff is clamped to [0, dragInterval], so the easing never overshoots the end point.
			// Every case that sets startDragTime also sets a non-zero dragInterval.
			float diff = Mathf.Clamp(now - startDragTime, 0f, dragInterval);

			float x = DALTETEC.Math.DALTETECEasing.EaseOutSine(diff, startDragPos.x, endDragPos.x - startDragPos.x, dragInterval);
			float y = DALTETEC.Math.DALTETECEasing.EaseOutSine(diff, startDragPos.y, endDragPos.y - startDragPos.y, dragInterval);

			// At the end of a sweep the hand jumps back to the start, and the 2 s or 1 s loop
			// begins again.
			if(diff >= dragInterval)
			{
				startDragTime = now;
				hand.transform.position = startDragPos;
			}
			else
			{
				// The eased position always has z = 0.
				hand.transform.position = new Vector3(x, y);
			}
		}
		
		private void UpdateBlink(float now)
		{	
			if(null == blinkTarget || !blinkTarget.gameObject.activeInHierarchy)
			{
				return;
			}
			
			if(startBlinkTime < 0)
			{
				return; // Blink is not activate
			}
			
			float diff = Mathf.Clamp(now - startBlinkTime, 0f, blinkInterval);
			
			// Each half-cycle eases from the scale last reached, so the pulse carries on smoothly
			// when scaleChange flips sign.
			blinkScale = DALTETEC.Math.DALTETECEasing.EaseOutSine(diff, startScale, scaleChange, blinkInterval);
			
			if(diff >= blinkInterval)
			{
				scaleChange = scaleChange == 0.15f ? -0.15f : 0.15f;
				blinkInterval = scaleChange == 0.2f ? 0.7f : 0.2f;

				startScale = blinkScale;

				startBlinkTime = now;
			}
			else
			{				
				blinkTarget.transform.localScale = Vector3.one * blinkScale; 
			}
		}

		/*	Manager methods	*/
		public void OnReloadData()
		{
			// Each tutorial key is written 1 when that tutorial is done, so any positive stored
			// value means inactive. This mirrors Awake so the state can be reloaded later.
			firstTimeTutorial = EncryptedPlayerPrefs.GetInt("firstTimeTutorial", 0) > 0 ? false : true;

			cooklabTutorialActive = EncryptedPlayerPrefs.GetInt("cooklabTutorialActive", 0) > 0 ? false : true;
			
			ingameTutorialActive = EncryptedPlayerPrefs.GetInt("ingameTutorialActive", 0) > 0 ? false : true;
			
			stickerTutorialActive = EncryptedPlayerPrefs.GetInt("stickerTutorialActive", 0) > 0 ? false : true;

			canShowDailyAfterTutorial = EncryptedPlayerPrefs.GetInt("canShowDailyAfterTutorial", 0) > 0 ? true : false;

			UIRoot uiRoot = UIRoot.Instance;
			if (uiRoot != null)
			{
				// The daily bonus popup is only offered when the start page is showing, and daily
				// missions are handed out whenever a UI root exists.
				if("StartPage" == UIManager.Instance.ActivePageName)
				{
					uiRoot.ShowDailyBonusPopup();
				}

				uiRoot.GiveDailyMissions();
			}
		}
		
		
		/* MonoBehaviour methods	*/
		private void Awake()
		{
			base.Awake();
			
			// The recipes manager fetched here is needed by the TapFrosting, TapPaper and
			// DragDecoration cases.
			recipesManager = Manager<StrawberryRecipesManager>.Get();

			currentTutorialStep = 0;

			currentTutorialActions = cookLabActions;

			startHandScale = handPrefab.transform.localScale;

			firstTimeTutorial = EncryptedPlayerPrefs.GetInt("firstTimeTutorial", 0) > 0 ? false : true;

			cooklabTutorialActive = EncryptedPlayerPrefs.GetInt("cooklabTutorialActive", 0) > 0 ? false : true;

			ingameTutorialActive = EncryptedPlayerPrefs.GetInt("ingameTutorialActive", 0) > 0 ? false : true;

			stickerTutorialActive = EncryptedPlayerPrefs.GetInt("stickerTutorialActive", 0) > 0 ? false : true;

			canShowDailyAfterTutorial = EncryptedPlayerPrefs.GetInt("canShowDailyAfterTutorial", 0) > 0 ? true : false;
		}

		/*	Update	*/
		private void Update()
		{
			float now = UIManager.Instance.UITimeSource.TotalTime;

			// This is checked before the early return, so the end-of-stickers popup still appears
			// 1 s later even after every tutorial is inactive.
			if (endOfStickersTutorialTimer > 0f && now - endOfStickersTutorialTimer > 1f)
			{
				endOfStickersTutorialTimer = -1f;
				UIManager.Instance.PushPopup("EndTutorialPopup");
			}

			// Per-frame work is skipped once every tutorial is done and no good-luck popup is
			// waiting.
			if(!cooklabTutorialActive && !ingameTutorialActive && !stickerTutorialActive && endTutorialTimer <= 0f)
			{
				return;
			}

			// Waits 1 s of UI time, and also for master time to be running, before showing good
			// luck and giving input back.
			if(endTutorialTimer > 0f && now - endTutorialTimer >= 1f && !TimeManager.Instance.MasterSource.IsPaused && TimeManager.Instance.MasterSource.TimeMultiplier >= 0.0001f)
			{
				endTutorialTimer = -1f;
				UIRoot.Instance.ShowGoodLuckPopup();
				
				StrawberryGame.Instance.player.EnableAllInputs();
			}

			// Both updates run every frame. Each returns early when its action type is not set, so
			// only one of them moves the hand.
			UpdateTap(now);
			UpdateDrag(now);
		}
	}
}
