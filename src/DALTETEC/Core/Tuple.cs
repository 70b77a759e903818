/*
 * Holds two values of any types in public fields that stay reassignable.
 */
namespace DALTETEC.Core
{
	public class Tuple<A, B>
	{
		public A First;
		public B Second;

		public Tuple (A first, B second)
		{
			First = first;
			Second = second;
		}
	}
}
