namespace com.norronor
{
	/// <summary>
	/// What an IStateable exposes; nothing in the game drives one.
	/// </summary>
	public class StateMachine
	{
	}
}
