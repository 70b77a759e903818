using System.Collections.Generic;
using UnityEngine;
using DALTETEC.XML;
using TorroVex.Shop;

/// <summary>
/// A cake built from its recipe: the pieces to colour, the decorations to lay on it (children
/// decoration_1..n, shown in the cook lab), the valid area where decorations stay, the box of a
/// new cake. In the cook lab the UIDecorationsManager has it read the touches (UpdateLab): a tap
/// colours a piece, a drag from a decoration lays a copy, a laid one is moved or dragged off.
/// Every change can be undone.
/// </summary>
[AddComponentMenu("TorroVex/UI/UICake")]
public class UICake : MonoBehaviour
{
	public class Ingredient
	{
		public FruitType type;
		public int count;
	}

	/// <summary>One change: a colour (part, previous colour), a decoration laid, moved (previous position) or taken off.</summary>
	private class Action
	{
		public UICakePart part;
		public int color;
		public Vector3 position;
		public bool added;
		public bool removed;
	}

	private const string kShownKey = "cake_shown_";
	private const int kDecorationsSortingOrder = 10;
	private const int kBoxSortingOrder = 30;

	public UICakeButton button;
	[System.NonSerialized]
	public bool draggingDecoration = false;
	/// <summary>Grows with every decoration laid: the last one is drawn above the others.</summary>
	[System.NonSerialized]
	public int sortingOrderCounter = 0;

	private StrawberryRecipesManager.Recipe recipe;
	private int prize;
	private Vector3 center;
	private Rect area;
	private List<UICakePart> parts = new List<UICakePart> ();
	private List<UICakePart> decorationButtons = new List<UICakePart> ();
	/// <summary>Every decoration laid since the last reset, those taken off too (inactive, for undo).</summary>
	private List<UICakePart> placed = new List<UICakePart> ();
	private List<Action> actions = new List<Action> ();
	private bool inLab = false;
	private bool confirmed = false;
	private bool decorationsEnabled = false;
	private UICakePart taken;
	private bool takenIsNew;
	private int takenFingerId = -1;
	private Vector3 takenFrom;
	private Vector3 grabOffset;

	public static bool IsShown (string recipeId)
	{
		return EncryptedPlayerPrefs.GetBool (kShownKey + recipeId, false);
	}

	/// <summary>The cake of the recipe under parent, hidden; its pieces are blank sprites of the recipe's sizes.</summary>
	public static UICake Create (StrawberryRecipesManager.Recipe recipe, Transform parent)
	{
		GameObject go = new GameObject (recipe.id);
		go.transform.parent = parent;
		UICake cake = go.AddComponent<UICake> ();
		cake.recipe = recipe;
		cake.prize = recipe.node.GetAttributeAsInt ("prize");
		cake.center = recipe.node.GetAttributeAsVector4 ("center");
		Vector4 area = recipe.node.GetAttributeAsVector4 ("area");
		cake.area = new Rect (area.x, area.y, area.z, area.w);

		foreach (XMLNode node in recipe.node.children)
		{
			if (node.tagName.Equals ("part"))
			{
				UICakePart part = cake.CreatePart (node, "part_" + (cake.parts.Count + 1), cake.parts.Count + 1);
				part.type = (UICakePart.Type)System.Enum.Parse (typeof(UICakePart.Type), node.GetAttributeAsString ("type"), true);
				cake.parts.Add (part);
			}
			else if (node.tagName.Equals ("decoration"))
			{
				UICakePart decoration = cake.CreatePart (node, "decoration_" + (cake.decorationButtons.Count + 1), kDecorationsSortingOrder);
				decoration.type = UICakePart.Type.Decoration;
				decoration.gameObject.SetActive (false);
				cake.decorationButtons.Add (decoration);
			}
		}

		GameObject buttonObject = new GameObject ("button");
		buttonObject.transform.parent = go.transform;
		cake.button = buttonObject.AddComponent<UICakeButton> ();
		GameObject box = new GameObject ("box", typeof(SpriteRenderer), typeof(Animation));
		box.transform.parent = buttonObject.transform;
		box.transform.localPosition = cake.area.center;
		box.transform.localScale = new Vector3 (cake.area.width, cake.area.height, 1f);
		box.GetComponent<SpriteRenderer> ().sortingOrder = kBoxSortingOrder;
		box.SetActive (false);
		cake.button.box = box.GetComponent<Animation> ();

		go.SetActive (false);
		return cake;
	}

	private UICakePart CreatePart (XMLNode node, string name, int sortingOrder)
	{
		GameObject go = new GameObject (name, typeof(SpriteRenderer), typeof(BoxCollider2D));
		go.transform.parent = transform;
		go.transform.localPosition = (Vector3)node.GetAttributeAsVector4 ("pos");
		Vector4 size = node.GetAttributeAsVector4 ("size");
		go.GetComponent<BoxCollider2D> ().size = new Vector2 (size.x, size.y);
		go.GetComponent<SpriteRenderer> ().sortingOrder = sortingOrder;
		UICakePart part = go.AddComponent<UICakePart> ();
		string[] colors = node.GetAttributeAsString (node.HasAttribute ("colors") ? "colors" : "color").Split (',');
		part.colors = System.Array.ConvertAll (colors, ParseColor);
		part.SetColor (0);
		return part;
	}

	private static Color ParseColor (string hex)
	{
		int rgb = System.Convert.ToInt32 (hex, 16);
		return new Color (((rgb >> 16) & 0xff) / 255f, ((rgb >> 8) & 0xff) / 255f, (rgb & 0xff) / 255f);
	}

	public Ingredient[] GetIngredients ()
	{
		return recipe.ingredients;
	}

	public int GetPrize ()
	{
		return prize;
	}

	public StrawberryRecipesManager.CookbookTypes GetRecipeType ()
	{
		return recipe.type;
	}

	public Vector3 GetCenterPosition ()
	{
		return transform.TransformPoint (center);
	}

	public bool IsInValidArea (Vector3 p)
	{
		return area.Contains (transform.InverseTransformPoint (p));
	}

	public bool IsAlreadyShown ()
	{
		return IsShown (recipe.id);
	}

	public void OnShownFirstTime ()
	{
		EncryptedPlayerPrefs.SetBool (kShownKey + recipe.id, true);
	}

	/// <summary>Shows the cake drawn sortingOrderDelta orders off; Hide with the same delta puts them back.</summary>
	public void Show (int sortingOrderDelta = 0)
	{
		AddSortingOrder (sortingOrderDelta);
		gameObject.SetActive (true);
	}

	public void Hide (int sortingOrderDelta = 0)
	{
		AddSortingOrder (-sortingOrderDelta);
		gameObject.SetActive (false);
	}

	private void AddSortingOrder (int delta)
	{
		foreach (SpriteRenderer rndr in GetComponentsInChildren<SpriteRenderer> (true))
		{
			rndr.sortingOrder += delta;
		}
	}

	/// <summary>The decorations can be taken; they can't during the cook-lab tutorial until it asks.</summary>
	public void StartCookLab ()
	{
		inLab = true;
		confirmed = false;
		decorationsEnabled = !Manager<StrawberryTutorialManager>.Get ().cooklabTutorialActive;
		SetDecorationsButtonsActive (true);
		UIDecorationsManager.Instance.SetCurrentCake (this);
	}

	public void EnableDecorationsButtons ()
	{
		decorationsEnabled = true;
	}

	/// <summary>The cake is done: the decorations to take go away.</summary>
	public void ConfirmCookLab ()
	{
		confirmed = true;
		SetDecorationsButtonsActive (false);
	}

	public void EndCookLab ()
	{
		DropTaken (false);
		inLab = false;
		SetDecorationsButtonsActive (false);
		UIDecorationsManager.Instance.SetCurrentCake (null);
	}

	private void SetDecorationsButtonsActive (bool active)
	{
		foreach (UICakePart decoration in decorationButtons)
		{
			decoration.gameObject.SetActive (active);
		}
	}

	public bool IsADecorationTaken ()
	{
		return taken != null;
	}

	public bool CanUndoAction ()
	{
		return actions.Count > 0;
	}

	public void UndoAction ()
	{
		Action action = actions[actions.Count - 1];
		actions.RemoveAt (actions.Count - 1);
		if (action.added)
		{
			placed.Remove (action.part);
			Destroy (action.part.gameObject);
		}
		else if (action.removed)
		{
			action.part.gameObject.SetActive (true);
		}
		else if (action.part.type == UICakePart.Type.Decoration)
		{
			action.part.transform.localPosition = action.position;
		}
		else
		{
			action.part.SetColor (action.color);
		}
	}

	/// <summary>Back to the plain cake: first colours, no decorations, nothing to undo.</summary>
	public void Reset ()
	{
		DropTaken (false);
		foreach (UICakePart decoration in placed)
		{
			Destroy (decoration.gameObject);
		}
		placed.Clear ();
		actions.Clear ();
		foreach (UICakePart part in parts)
		{
			part.SetColor (0);
		}
		sortingOrderCounter = 0;
	}

	/// <summary>Reads the touches of the cook lab while its input is on and no popup is up.</summary>
	public void UpdateLab ()
	{
		UICookLabPage page = GetComponentInParent<UICookLabPage> ();
		if (!inLab || confirmed)
		{
			return;
		}
		if (!page.labInputEnabled || UIManager.Instance.disableInputs || UIManager.Instance.FrontPopup != null)
		{
			DropTaken (false);
			return;
		}

		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch touch = Input.GetTouch (i);
			Vector3 pos = UIManager.Instance.UICamera.ScreenToWorldPoint (touch.position);
			pos.z = transform.position.z;
			switch (touch.phase)
			{
			case TouchPhase.Began:
				if (taken == null && !UIManager.Instance.IsButtonUnder (touch.position))
				{
					OnTouchBegan (touch.fingerId, pos, page);
				}
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (taken != null && touch.fingerId == takenFingerId)
				{
					taken.transform.position = pos + grabOffset;
					draggingDecoration = true;
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (taken != null && touch.fingerId == takenFingerId)
				{
					DropTaken (true);
				}
				break;
			}
		}
	}

	private void OnTouchBegan (int fingerId, Vector3 pos, UICookLabPage page)
	{
		UICakePart hit = decorationsEnabled ? GetTopPartAt (decorationButtons, pos) : null;
		if (hit != null)
		{
			taken = (UICakePart)Instantiate (hit);
			taken.transform.parent = transform;
			taken.transform.localPosition = hit.transform.localPosition;
			taken.transform.localScale = hit.transform.localScale;
			taken.GetComponent<SpriteRenderer> ().sortingOrder = hit.GetComponent<SpriteRenderer> ().sortingOrder + parts.Count + sortingOrderCounter + 1;
			takenIsNew = true;
		}
		else if ((hit = GetTopPartAt (placed, pos)) != null)
		{
			taken = hit;
			takenIsNew = false;
		}
		else if ((hit = GetTopPartAt (parts, pos)) != null)
		{
			AddAction (hit).color = hit.colorIndex;
			hit.NextColor ();
			page.OnColorChanged ();
			Manager<StrawberryTutorialManager>.Get ().CakePartChanged (hit.type);
			return;
		}
		else
		{
			return;
		}
		takenFingerId = fingerId;
		takenFrom = taken.transform.localPosition;
		grabOffset = taken.transform.position - pos;
	}

	private UICakePart GetTopPartAt (List<UICakePart> list, Vector3 pos)
	{
		UICakePart top = null;
		foreach (UICakePart part in list)
		{
			if (part.Contains (pos) && (top == null || part.GetComponent<SpriteRenderer> ().sortingOrder > top.GetComponent<SpriteRenderer> ().sortingOrder))
			{
				top = part;
			}
		}
		return top;
	}

	/// <summary>
	/// Lets the decoration go: in the valid area a new one is laid (above the others) or a laid one
	/// stays moved; outside a new one goes away and a laid one is taken off. Without apply it is as
	/// if it had not been taken.
	/// </summary>
	private void DropTaken (bool apply)
	{
		if (taken == null)
		{
			return;
		}
		UICookLabPage page = GetComponentInParent<UICookLabPage> ();
		bool inArea = apply && IsInValidArea (taken.transform.position);
		if (takenIsNew && inArea)
		{
			sortingOrderCounter++;
			taken.GetComponent<SpriteRenderer> ().sortingOrder = parts.Count + sortingOrderCounter;
			placed.Add (taken);
			AddAction (taken).added = true;
			page.OnDecorationAdded ();
			Manager<StrawberryTutorialManager>.Get ().CakePartChanged (UICakePart.Type.Decoration);
		}
		else if (takenIsNew)
		{
			Destroy (taken.gameObject);
		}
		else if (inArea)
		{
			AddAction (taken).position = takenFrom;
		}
		else if (apply)
		{
			taken.gameObject.SetActive (false);
			AddAction (taken).removed = true;
			page.OnDecorationRemoved ();
		}
		else
		{
			taken.transform.localPosition = takenFrom;
		}
		taken = null;
		takenFingerId = -1;
		draggingDecoration = false;
	}

	private Action AddAction (UICakePart part)
	{
		Action action = new Action ();
		action.part = part;
		actions.Add (action);
		return action;
	}
}
