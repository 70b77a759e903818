using UnityEngine;

/// <summary>
/// Marks an object of a block as part of the layer blockLayer (an index in the block data's layers).
/// </summary>
[AddComponentMenu("TorroVex/Neverending/StrawberryBlockObject")]
public class StrawberryBlockObject : MonoBehaviour
{
	public int blockLayer;
}
