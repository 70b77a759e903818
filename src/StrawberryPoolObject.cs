using System;
using UnityEngine;
using DALTETEC.Neverending;

[AddComponentMenu("TorroVex/Neverending/StrawberryPoolObject")]
public class StrawberryPoolObject : NeverendingPoolObject
{
	/// <summary>
	/// The placeholder that placed this object, null when it was taken by code.
	/// </summary>
	[NonSerialized]
	public StrawberryPlaceholder placeholder;
}
