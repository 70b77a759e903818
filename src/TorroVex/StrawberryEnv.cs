using UnityEngine;


namespace TorroVex
{
	/// <summary>
	/// Implicit values 0 to 7. Reordering changes what any stored number means.
	/// </summary>
	public enum StrawberryEnv
	{
		Bucolic,
		Trunk,
		Houses,
		Autumn,
		ShoreSide,
		SnowyPlains,
		FromTree,
		FastRiver
	}
}
