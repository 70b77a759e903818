/*
 * Declares a class with no fields or methods.
 */
using UnityEngine;


namespace DALTETEC.Norronor
{
	public class  WP8Bindings
	{
	}
}
