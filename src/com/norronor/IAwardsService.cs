/*
 * Contract to show, give and query awards identified by unsigned integer ids.
 */
namespace com.norronor
{
	public interface IAwardsService
	{
		void ShowAward(uint awardId);
		void GiveAward(uint awardId);
		void HasAward(uint awardId);
	}
}
