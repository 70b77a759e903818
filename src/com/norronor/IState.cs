/*
 * State contract with an Id and Enter, Update and Exit hooks.
 */
namespace com.norronor
{
	public interface IState
	{
		string Id {get;}
		void Enter();
		void Update();
		void Exit();
	}
}
