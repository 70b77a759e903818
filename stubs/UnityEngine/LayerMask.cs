// Part of the headless stand-in for the Unity engine: LayerMask and the project's layer names.
namespace UnityEngine
{
	public struct LayerMask
	{
		int mask;

		public static implicit operator int (LayerMask mask)
		{
			return mask.mask;
		}

		public static implicit operator LayerMask (int intVal)
		{
			return new LayerMask { mask = intVal };
		}

		// The project's one named layer the game looks up: its UI layer.
		public static int NameToLayer (string layerName)
		{
			return layerName == "UI_DALTETEC" ? 31 : -1;
		}
	}
}
