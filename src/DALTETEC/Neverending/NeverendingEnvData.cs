/*
 * Tags a GameObject with an environment id of the generic type E.
 */
using UnityEngine;

namespace DALTETEC.Neverending
{
	public class NeverendingEnvData<E> : MonoBehaviour
	{
		public E id;
	}
}
