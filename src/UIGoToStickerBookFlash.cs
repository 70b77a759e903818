/*
 * Full-screen flash that plays its animation and particle effect when enabled. It turns itself off
 * when the animation ends. An animation event moves the UI to the sticker book page, carrying the
 * sticker stored in stickerToAttach.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UIGoToStickerBookFlash")]
public class UIGoToStickerBookFlash : Manager<UIGoToStickerBookFlash>
{
	public static UIGoToStickerBookFlash Instance {
		get { return Get(); }
	}
	
	public	ParticleSystem	fx;
	[System.NonSerialized]	public	TorroVex.Stickers.Sticker	stickerToAttach;
	
	void AnimEvent_OnJumpToStickerBook()
	{		
		// The static flag is set before the page is told which sticker to attach.
		UIStickerBookPage.PickingSticker = true;
		UIStickerBookPage stickerBookPage = UIRoot.Instance.gameObject.GetComponentsInChildren<UIStickerBookPage>(true)[0];
		
		stickerBookPage.GoAttachSticker(stickerToAttach);		
		UIManager.Instance.GoToPage("StickerBookPage");
	}
	
	void Awake()
	{
		base.Awake();
		
		// Starts hidden; showing it later triggers OnEnable.
		gameObject.SetActive(false);
		
		SpriteRenderer flashRenderer = gameObject.GetComponent<SpriteRenderer>();
		ParticleSystemRenderer[] fxRenderers = fx.gameObject.GetComponentsInChildren<ParticleSystemRenderer>(true);
		foreach(ParticleSystemRenderer fxRenderer in fxRenderers)
		{
			// Keeps every particle layer drawn one sorting step above the flash sprite.
			fxRenderer.sortingOrder = flashRenderer.sortingOrder + 1;
		}
	}
	
	void OnEnable()
	{
		animation.Play();
		animation[animation.clip.name].speed = 0.5f;
		// Sample applies the first frame at once, so the flash does not show its unanimated pose
		// for a frame.
		animation.Sample();		
		
		fx.Play();
	}
	void LateUpdate()
	{
		if (!animation.isPlaying)
		{
			gameObject.SetActive(false);
		}
	}
}
