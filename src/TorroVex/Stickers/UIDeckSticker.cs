/*
 * Switches a sticker sprite between its own material with a white tint and the manager's missing
 * material with missingColor, and shows the question mark only while the sticker is missing.
 */
using UnityEngine;

using TorroVex.Managers;

namespace TorroVex.Stickers
{
	public class UIDeckSticker : MonoBehaviour
	{
	    public Sticker sticker { get; internal set; }

	    public Color missingColor { get; internal set; }

	    public GameObject questionMark { get; internal set; }

	    protected Material startMaterial;

		private void Awake()
		{
	        if (null == startMaterial)
	        {
	            startMaterial = gameObject.renderer.sharedMaterial;
	        }
	    }

        public void SetMissing(bool missing)
		{
            // SetMissing can run before Awake, which Unity delays until the object is first
            // active, so the original material is cached here first.
            if (null == startMaterial)
            {
				Awake();
            }
            SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
			if ( missing )
			{
                spriteRenderer.sharedMaterial = StrawberryStickersManager.Instance.stickerMissingMaterial;
                spriteRenderer.color = missingColor;
			}
			else
			{
                spriteRenderer.sharedMaterial = startMaterial;
                spriteRenderer.color = Color.white;
			}
			questionMark.SetActive( missing );
		}
	}
}
