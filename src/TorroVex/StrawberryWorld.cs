/*
 * Enum with a single member, Default, whose value is 0.
 */
using UnityEngine;

namespace TorroVex
{	
	public enum StrawberryWorld
	{
		Default
	}
}
