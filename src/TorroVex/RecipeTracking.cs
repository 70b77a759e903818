/*
 * Counts what the player does while making a recipe of a given cookbook type: decorations, colour
 * changes, undos, clear-alls and whether a photo was taken. The caller fires the On… methods as
 * events happen and reads the totals back through the getters.
 */
global using RecipeTracking = TorroVex.RecipeTracking;
namespace TorroVex
{
	public class RecipeTracking
	{
		private int numDecorations;
		private int numColorChanges;
		private int numUndos;
		private int numClearAll;

		private bool photoTaken;
		
		private StrawberryRecipesManager.CookbookTypes recipeType;

		public RecipeTracking(StrawberryRecipesManager.CookbookTypes type)
		{
			numDecorations = 0;
			numColorChanges = 0;
			numUndos = 0;
			numClearAll = 0;

			photoTaken = false;

			recipeType = type;
		}

		public int NumDecorations { get { return numDecorations; } }
		public int NumColorChanges { get { return numColorChanges; } }
		public int NumUndos { get { return numUndos; } }
		public int NumClearAll { get { return numClearAll; } }

		public bool PhotoTaken { get { return photoTaken; } }

		public StrawberryRecipesManager.CookbookTypes RecipeType { get { return recipeType; } }

		public void OnDecorationAdded()
		{
			++numDecorations;
		}

		/// <summary>
		/// Decrements without a floor, so the total is whatever the add and remove calls net out
		/// to.
		/// </summary>
		public void OnDecorationRemoved()
		{
			--numDecorations;
		}

		public void OnColorChanged()
		{
			++numColorChanges;
		}

		public void OnUndo()
		{
			++numUndos;
		}

		/// <summary>
		/// Clear-all empties the cake, so the decoration total drops to zero while colour-change
		/// and undo counts are kept.
		/// </summary>
		public void OnClearAll()
		{
			++numClearAll;
			numDecorations = 0;
		}

		public void OnPhotoTaken()
		{
			photoTaken = true;
		}
	}
}
