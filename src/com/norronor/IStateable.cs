/*
 * Contract for an object that exposes a read-only StateMachine.
 */
namespace com.norronor
{
	public interface IStateable
	{
		StateMachine StateMachine
		{
			get;
		}
		
	}
}
