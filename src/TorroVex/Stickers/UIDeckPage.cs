/*
 * Tracks one page of deck stickers: IsCompletedPage checks that every sticker is owned, and
 * Initialize greys out each sticker that is not owned or is still to be attached.
 */
using UnityEngine;

using TorroVex.Managers;
using TorroVex.Game.UI;

namespace TorroVex.Stickers
{
	public class UIDeckPage : MonoBehaviour
	{
	    public UIDeckSticker[] stickers { get; internal set; }

	    public bool IsCompletedPage()
	    {
	        int owned = 0;
	        for (int i = 0; i < stickers.Length; i++)
	        {
	            if (stickers[i].sticker.owned)
	            {
	                owned++;
	            }
	        }
	        // An empty page counts as complete, since 0 equals 0.
	        return (owned == stickers.Length);
	    }

		public void Initialize()
		{
			foreach ( UIDeckSticker st in stickers )
			{
				st.SetMissing( (!st.sticker.owned) || st.sticker.toBeAttached );
			}
		}
	}
}
