// Stands in for the editor's scene and prefab data: helpers that build scene objects in code (shared by MainScene,
// its two halves and the tests), and that tap buttons, drag, swipe and press keys through the stand-in's Input.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class SceneKit
{
	const int UILayer = 31;

	// Buttons get free places on a grid over the UI camera's view, so each one can be tapped on its own.
	const int SlotColumns = 16, SlotRows = 24;
	const float SlotSpace = 0.4f, ButtonSize = 0.35f;
	static int nextSlot;

	/// <summary>Buttons made from here on are placed from the first grid place again (each scene build starts over).</summary>
	public static void ResetSlots ()
	{
		nextSlot = 0;
	}

	/// <summary>The object at path under parent (parent itself for ""), making each missing segment, with the components it lacks.</summary>
	public static GameObject Child (Transform parent, string path, params Type[] components)
	{
		Transform t = parent;
		foreach (string segment in path.Split (new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			Transform next = t.FindChild (segment);
			t = next != null ? next : Make (t, segment, Vector3.zero).transform;
		}
		foreach (Type type in components)
		{
			if (t.gameObject.GetComponent (type) == null)
			{
				t.gameObject.AddComponent (type);
			}
		}
		return t.gameObject;
	}

	/// <summary>Gives the object these components; it is a prefab or not active yet, so none of them wakes now.</summary>
	public static GameObject With (GameObject go, params Type[] components)
	{
		foreach (Type type in components)
		{
			go.AddComponent (type);
		}
		return go;
	}

	/// <summary>A new object under parent (a prefab or an object not active yet).</summary>
	public static GameObject Make (Transform parent, string name, Vector3 localPosition, params Type[] components)
	{
		GameObject go = new GameObject (name);
		go.transform.SetParent (parent, false);
		go.transform.localPosition = localPosition;
		return With (go, components);
	}

	public static T Add<T> (Transform parent, string path) where T : Component
	{
		return Child (parent, path, typeof (T)).GetComponent<T> ();
	}

	public static UITextField Text (Transform parent, string path)
	{
		return Add<UITextField> (parent, path);
	}

	/// <summary>A sprite renderer showing a blank sprite named after the object.</summary>
	public static SpriteRenderer Sprite (Transform parent, string path)
	{
		SpriteRenderer r = Add<SpriteRenderer> (parent, path);
		r.sprite = BlankSprite (r.name);
		return r;
	}

	public static UINineSlice NineSlice (Transform parent, string path, float width, float height)
	{
		UINineSlice n = Child (parent, path, typeof (SpriteRenderer), typeof (UINineSlice)).GetComponent<UINineSlice> ();
		n.width = width;
		n.height = height;
		return n;
	}

	public static ParticleSystem Particles (Transform parent, string path)
	{
		return Child (parent, path, typeof (ParticleSystem), typeof (ParticleSystemRenderer)).GetComponent<ParticleSystem> ();
	}

	/// <summary>An Animation holding clips of the given length; the first one is its default clip.</summary>
	public static Animation Anim (Transform parent, string path, float length, params string[] clips)
	{
		return Anim (parent, path, length, WrapMode.Default, clips);
	}

	/// <summary>With ClampForever a clip keeps playing past its end, where scripts wait for normalizedTime to reach 1.</summary>
	public static Animation Anim (Transform parent, string path, float length, WrapMode wrap, params string[] clips)
	{
		Animation anim = Add<Animation> (parent, path);
		foreach (string name in clips)
		{
			AnimationClip clip = Clip (name, length, wrap);
			anim.AddClip (clip, name);
			if (anim.clip == null)
			{
				anim.clip = clip;
			}
		}
		return anim;
	}

	public static AnimationClip Clip (string name, float length, WrapMode wrap)
	{
		return new AnimationClip { name = name, length = length, wrapMode = wrap };
	}

	/// <summary>
	/// A UIButton on layer 31 with a box collider, at the next free place of the grid; its release calls handler on
	/// target (when given) with the button, as the scene's signal did.
	/// </summary>
	public static UIButton Button (Transform parent, string path, GameObject target = null, string handler = null)
	{
		GameObject go = Child (parent, path, typeof (BoxCollider2D), typeof (UIButton));
		go.layer = UILayer;
		go.GetComponent<BoxCollider2D> ().size = new Vector2 (ButtonSize, ButtonSize);
		int slot = nextSlot++ % (SlotColumns * SlotRows);
		go.transform.position = new Vector3 (-3f + (slot % SlotColumns) * SlotSpace, 4.6f - (slot / SlotColumns) * SlotSpace, 0f);
		UIButton button = go.GetComponent<UIButton> ();
		if (handler != null)
		{
			button.onReleaseEvent.AddTarget (target, handler);
		}
		return button;
	}

	/// <summary>
	/// A button over the whole view behind the others of its depth (a popup's BlockButton, a swipe area); it goes
	/// right under the page or popup root, since a deeper button under a point is taken first.
	/// </summary>
	public static UIButton Area (Transform parent, string path, GameObject target = null, string handler = null)
	{
		UIButton button = Button (parent, path, target, handler);
		button.GetComponent<BoxCollider2D> ().size = new Vector2 (20f, 20f);
		button.transform.position = new Vector3 (0f, 0f, 1f);
		return button;
	}

	public static Sprite BlankSprite (string name)
	{
		return (Sprite)Resources.Load ("ui/" + name, typeof (Sprite));
	}

	public static AudioClip BlankClip (string name)
	{
		return (AudioClip)Resources.Load ("sounds/" + name, typeof (AudioClip));
	}

	public static Sprite[] BlankSprites (string prefix, int count)
	{
		Sprite[] sprites = new Sprite[count];
		for (int i = 0; i < count; i++)
		{
			sprites[i] = BlankSprite (prefix + i);
		}
		return sprites;
	}

	/// <summary>A prefab asset (never active; Instantiate makes live copies) with these components.</summary>
	public static GameObject Prefab (string name, params Type[] components)
	{
		return With (EngineLoop.MakePrefab (new GameObject (name)), components);
	}

	/// <summary>Gives each unset public AudioClip field of the component a blank clip named after the field.</summary>
	public static void BlankClips (Component c)
	{
		foreach (FieldInfo f in c.GetType ().GetFields (BindingFlags.Public | BindingFlags.Instance))
		{
			if (f.FieldType == typeof (AudioClip) && f.GetValue (c) == null)
			{
				f.SetValue (c, BlankClip (f.Name));
			}
		}
	}

	// --------------------------------------------------------------------
	// input
	// --------------------------------------------------------------------

	/// <summary>Where the centre of the object's 2D collider (a scroller's: of its scroll area) is.</summary>
	public static Vector3 Centre (Component c)
	{
		UIScroller scroller = c as UIScroller;
		return c.transform.TransformPoint (scroller != null ? scroller.scrollArea.center : c.GetComponent<Collider2D> ().offset);
	}

	/// <summary>Where Centre is on the screen of the UI camera.</summary>
	public static Vector2 ScreenPoint (Component c)
	{
		return UIManager.Instance.UICamera.WorldToScreenPoint (Centre (c));
	}

	/// <summary>The active buttons that a tap on their centre reaches now.</summary>
	public static List<UIButton> Buttons ()
	{
		return new List<UIButton> (UnityEngine.Object.FindObjectsOfType<UIButton> ()).FindAll (b => b.State != UIButton.StateType.Disabled && UIManager.Instance.GetFirstButtonUnder (ScreenPoint (b)) == b);
	}

	/// <summary>The first of Buttons () of that name, or null.</summary>
	public static UIButton FindButton (string name)
	{
		return Buttons ().Find (b => b.name == name);
	}

	/// <summary>A finger in that phase at the screen point for one frame.</summary>
	public static void Touch (TouchPhase phase, Vector2 screenPoint)
	{
		Input.SetTouches (new Touch { fingerId = 0, position = screenPoint, phase = phase });
		EngineLoop.Step ();
	}

	/// <summary>A finger down at the screen point for one frame and up the next.</summary>
	public static void Tap (Vector2 screenPoint)
	{
		Touch (TouchPhase.Began, screenPoint);
		Touch (TouchPhase.Ended, screenPoint);
	}

	/// <summary>Taps the named button (see FindButton); false when no such button takes a tap now.</summary>
	public static bool Tap (string buttonName)
	{
		UIButton button = FindButton (buttonName);
		if (button == null)
		{
			return false;
		}
		Tap (ScreenPoint (button));
		return true;
	}

	/// <summary>A finger in that phase at that point of the UI for one frame.</summary>
	public static void Touch (TouchPhase phase, Vector3 world)
	{
		Touch (phase, (Vector2)UIManager.Instance.UICamera.WorldToScreenPoint (world));
	}

	/// <summary>A finger down at from, held, nudged up (a decoration leaves its scroller upward), moved to to and lifted.</summary>
	public static void Drag (Vector3 from, Vector3 to, int holdFrames = 0)
	{
		Touch (TouchPhase.Began, from);
		for (int i = 0; i < holdFrames; i++)
		{
			Touch (TouchPhase.Stationary, from);
		}
		Touch (TouchPhase.Moved, from + new Vector3 (0f, 0.1f, 0f));
		Touch (TouchPhase.Moved, to);
		Touch (TouchPhase.Ended, to);
		EngineLoop.Advance (5);
	}

	/// <summary>A finger down at from, moved to to, held there (no throw) and lifted; then a scroller settles.</summary>
	public static void Swipe (Vector3 from, Vector3 to)
	{
		for (int i = 0; i <= 12; i++)
		{
			Touch (i == 0 ? TouchPhase.Began : i == 12 ? TouchPhase.Ended : TouchPhase.Moved, Vector3.Lerp (from, to, Mathf.Min (i / 4f, 1f)));
		}
		EngineLoop.AdvanceSeconds (1.5f);
	}

	/// <summary>The key down for one frame and up the next.</summary>
	public static void Press (KeyCode key)
	{
		Input.SetKey (key, true);
		EngineLoop.Step ();
		Input.SetKey (key, false);
		EngineLoop.Step ();
	}
}
