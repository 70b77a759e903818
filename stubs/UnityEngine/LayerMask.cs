// Part of the headless stand-in for the Unity engine: LayerMask and the project's layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		int mask;

		public int value
		{
			get { return mask; }
			set { mask = value; }
		}

		public static implicit operator int (LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask (int intVal)
		{
			return new LayerMask { mask = intVal };
		}

		public static int NameToLayer (string layerName)
		{
			// Unity's built-in layers, and the UI layer the game names.
			switch (layerName)
			{
				case "Default": return 0;
				case "TransparentFX": return 1;
				case "Ignore Raycast": return 2;
				case "Water": return 4;
				case "UI_DALTETEC": return 31;
				default: return -1;
			}
		}
	}
}
