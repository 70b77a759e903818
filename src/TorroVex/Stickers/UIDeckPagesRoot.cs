/*
 * Shows one deck page at a time and keeps its index in currentPageIndex. InitializePages refreshes
 * every page's stickers before showing the root, and the Go methods switch pages by turning page
 * objects on and off.
 */
using UnityEngine;

using TorroVex.Managers;

namespace TorroVex.Stickers
{
	public class UIDeckPagesRoot : MonoBehaviour
	{
	    public UIDeckPage[] pages { get; internal set; }

		protected int currentPageIndex;

	    public int CurrentPageIndex()
	    {
	        return currentPageIndex;
	    }

	    public void InitializePages()
		{
			foreach ( UIDeckPage deckPage in pages )
			{
				deckPage.Initialize();
			}
            gameObject.SetActive(true);
		}

		public void SetPagesElementsOrder( int sortingOrderBase )
		{
			SpriteRenderer[] allSprites = transform.GetComponentsInChildren<SpriteRenderer>( true );
            foreach ( SpriteRenderer s in allSprites )
			{
				// Shifts each sprite's order by the base, including inactive sprites; sprites
				// named question_mark then get a fixed order of 35 instead.
				s.sortingOrder += sortingOrderBase;
				if (s.name.Equals("question_mark"))
				{
				    s.sortingOrder = 35;
				}
			}
		}

		public void GoToPage( int pageNumber )
		{
			foreach ( UIDeckPage deckPage in pages )
			{
				deckPage.gameObject.SetActive( false );
			}
			// With 4 pages, 9 clamps to index 3 and -2 clamps to 0.
			currentPageIndex = Mathf.Clamp(pageNumber, 0, pages.Length-1);
			pages[currentPageIndex].gameObject.SetActive( true );            
		}

		public void GoToNextPage( int direction )
		{
			// A call that would step past the first or last page does nothing; otherwise index 2
			// with direction 1 shows page 3.
			if ( direction > 0 && currentPageIndex == pages.Length - 1 )
			{
				return;
			}
			if ( direction < 0 && currentPageIndex == 0 )
			{
				return;
			}
			pages[ currentPageIndex ].gameObject.SetActive( false );
			currentPageIndex += direction;
			pages[ currentPageIndex ].gameObject.SetActive( true );
		}
	}
}
