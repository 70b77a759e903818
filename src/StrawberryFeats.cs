/*
 * Keeps achievements and missions, each a set of condition groups over per-event counters stored
 * in EncryptedPlayerPrefs. Feats are declared through a builder sequence: BeginAchievement or
 * BeginMission, then BeginConditionGroup and AddCondition calls, EndConditionGroup, and
 * EndAchievement or EndMission. The builder writes into the feat whose index is held in
 * beginFeatIndex, so the calls must nest in that order. TrackEvent adds to the counter of an event
 * and parameter and finds each feat listening to it through featIds. It recomputes that feat's
 * progress with ProcessConditionGroup and broadcasts FeatData through SendMessage and the update
 * signals. Missions also store their active and rewarded flags and per-condition start values, so
 * their progress counts from the totals recorded at their last clear.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;

public class StrawberryFeats : Manager<StrawberryFeats>
{
	#region Types

	public enum FeatType
	{
		Achievement,
		Mission
	}

	public enum ConditionGroupType
	{
		AndOrSum,
		OrOrMax
	}

	public enum Event
	{
		Bake,
		GatherCurrency,
		TakePhoto,
		TakeBoost,
		BuyOutfit,
		JumpOnObstacle,
		MaxOutBoost,
		BuyPuppy,
		GatherCurrencyForMissions,
		JumpOverObstacle,
		TakeSlidePlant,
		SlideUnderObstacle,
		MetersForMissions,
		LaneChange,
		BuyFruitCrate,
		UpgradeBoost

	}

	public enum Currency
	{
		Coins,
		Fruits
	}

	public struct Feat
	{
		public string id;
		public bool active;
		public bool rewarded;
		public FeatType type;
		public ConditionGroup[] conditionGroups;
	}

	/// <summary>
	/// beginsAt is the event total at which counting starts, and progress is the live total minus
	/// it; threshold 0 is used when the group's own totalThreshold is the target.
	/// </summary>
	public struct Condition
	{
		public Event evnt;
		public int param;
		public int beginsAt;
		public int threshold;
	}

	/// <summary>
	/// totalThreshold 0 means each condition's own threshold is its target; a positive value is a
	/// shared target for the whole group.
	/// </summary>
	public struct ConditionGroup
	{
		public ConditionGroupType type;
		public int totalThreshold;
		public Condition[] conditions;
	}

	/// <summary>
	/// Progress snapshot sent to listeners: count out of total, summed over all groups of the feat.
	/// </summary>
	public class FeatData
	{
		public string id = null;
		public int count = 0;
		public int total = 0;
		public bool rewarded = false;
	}

	#endregion

	#region Constants

	/// <summary>
	/// Appended to a mission id to form the keys of its stored active and rewarded flags.
	/// </summary>
	private const string kActiveSuffix = "_a";
	private const string kRewardedSuffix = "_r";

	#endregion

	#region Properties

	public DALTETEC.Core.Signal onAchievementUpdate = DALTETEC.Core.Signal.Create<FeatData>();
	public DALTETEC.Core.Signal onMissionUpdate = DALTETEC.Core.Signal.Create<FeatData>();

	#endregion

	#region Implementation

	public static StrawberryFeats Instance
	{
		get
		{
			return Manager<StrawberryFeats>.Get();
		}
	}
	
	/// <summary>
	/// Key of a condition's stored start value: the feat id followed by the four characters of the
	/// event key. It shares keysBuilder and fourcc with GetEventKey.
	/// </summary>
	private string GetBeginsAtKey(string id, Event evnt, int param)
	{
		if (keysBuilder == null) keysBuilder = new StringBuilder();
		keysBuilder.Length = 0;
		keysBuilder.Append(id);
		GetEventFourCC(evnt, param, ref fourcc);
		keysBuilder.Append(fourcc);
		return keysBuilder.ToString();
	}

	private string GetEventKey(Event evnt, int param)
	{
		if (keysBuilder == null) keysBuilder = new StringBuilder();
		keysBuilder.Length = 0;
		GetEventFourCC(evnt, param, ref fourcc);
		keysBuilder.Append(fourcc);
		return keysBuilder.ToString();
	}
	
	/// <summary>
	/// Packs the event into the high 16 bits and the parameter into the low 16 bits, so parameters
	/// differing only above bit 15 share a key. Example: event value 2 with param 7 gives
	/// 0x00020007.
	/// </summary>
	private int GetEventFourCC(Event evnt, int param)
	{
		return ((((int)evnt & 0xFFFF) << 16) | (param & 0xFFFF));
	}

	private void GetEventFourCC(Event evnt, int param, ref char[] fourcc)
	{
		byte[] bytes = BitConverter.GetBytes(GetEventFourCC(evnt, param));
		// BitConverter follows the host byte order, so reversing on little-endian hosts yields
		// big-endian bytes. Each byte then becomes one character, in the same order on every
		// platform.
		if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
		if (fourcc == null) fourcc = new char[4];
		fourcc[0] = (char)bytes[0];
		fourcc[1] = (char)bytes[1];
		fourcc[2] = (char)bytes[2];
		fourcc[3] = (char)bytes[3];
	}

	/// <summary>
	/// Adds the group's progress and target to featCounter and featTotal. It returns true when the
	/// tracked event belongs to this group and moved it while it was still below its target.
	/// prevEvntCounter and evntCounter are the event's total before and after the event; passing
	/// the same value for both only computes progress.
	/// </summary>
	private bool ProcessConditionGroup(Event evnt, int param, int prevEvntCounter, int evntCounter, ConditionGroup group, ref int featCounter, ref int featTotal)
	{
		Condition[] conditions = group.conditions;
		int totalCounter = -1;
		int totalThreshold = group.totalThreshold;
		int currEvntIndex = -1;
		int prevEvntTotalCounter = 0;
		// The group's sum before the cap at its target, to tell whether it was below it before this event.
		int sumCounter = 0;
		bool finishEvntTrue = false;

		for (int i = 0, cnt = conditions.Length; i < cnt; i++)
		{
			Condition cond = conditions[i];
			int counter;

			if (evnt == cond.evnt && param == cond.param)
			{
				currEvntIndex = i;
				counter = (evntCounter - cond.beginsAt);

				// Used later if we need to now whether this call processed this event and signaled completion
				// Used strictly for events where group.totalThreshold != 0
				prevEvntTotalCounter = (prevEvntCounter - cond.beginsAt);
			}
			else
			{
				// Other conditions read their live totals from storage, minus their start value.
				counter = (EncryptedPlayerPrefs.GetInt(GetEventKey(cond.evnt, cond.param), 0) - cond.beginsAt);
			}

			switch (group.type)
			{
				case ConditionGroupType.AndOrSum:
					if (group.totalThreshold == 0)
					{
						// AND with no group target: each condition counts up to its own threshold,
						// and the thresholds sum to the target. Example: thresholds 3 and 2 with
						// counts 5 and 1 give 3 + 1 = 4 of 5.
						totalCounter = (Mathf.Max(0, totalCounter) + Mathf.Min(cond.threshold, counter));
						totalThreshold += cond.threshold;
					}
					else
					{
						// sumCounter stays uncapped; subtracting this event's increment from it
						// after the loop gives the sum before the event, and the event counts if
						// that was below the target. Example: target 10 and sum 10 after an
						// increment of 2 was 8 before, so it counts.
						sumCounter += counter;
						// Sum with a group target: counts add up and are capped at the target.
						totalCounter = Mathf.Min(totalThreshold, (Mathf.Max(0, totalCounter) + counter));
					}

					break;
				case ConditionGroupType.OrOrMax:
					// Once a condition has reached the target, later conditions no longer change
					// the result; totalCounter starts at -1, so the first condition always passes.
					if (totalCounter < totalThreshold)
					{
						if (group.totalThreshold == 0)
						{
							int cappedCounter = Mathf.Min(cond.threshold, counter);
							// OR with no group target: the condition with the highest capped count
							// wins, and a fully met one replaces any other. Example: A at 3 of 5
							// gives 3/5, then B at 2 of 2 gives 2/2 and stops further updates.
							if (cappedCounter == cond.threshold || cappedCounter > totalCounter)
							{
								totalCounter = cappedCounter;
								totalThreshold = cond.threshold;
							}
						}
						else
						{
							// Max with a group target: the event counts when its condition raises
							// the maximum of the conditions before it while its own previous count
							// was below the target.
							if (i == currEvntIndex && counter > totalCounter && prevEvntTotalCounter < totalThreshold)
							{
								// This means we have met some or all conditions in group for given event
								finishEvntTrue = true;
							}

							totalCounter = Mathf.Min(totalThreshold, Mathf.Max(totalCounter, counter));
						}
					}

					break;
			}
		}

		// Complete group in this call
		finishEvntTrue = finishEvntTrue || (group.type == ConditionGroupType.AndOrSum && sumCounter + (prevEvntCounter - evntCounter) < totalThreshold);

		// Without a group target, the event counts when its own condition was below its threshold
		// before; with one, finishEvntTrue decides. If the event appears twice in a group, the
		// last matching condition is the one checked.
		featCounter += totalCounter;
		featTotal += totalThreshold;

		// If currEvntIndex is greater or equal 0, group is definitely finished because an event of this type was just fired and is a part of group conditions
		return currEvntIndex > -1 && ((group.totalThreshold == 0 && prevEvntTotalCounter < group.conditions[currEvntIndex].threshold)
			|| (group.totalThreshold > 0 && finishEvntTrue));
	}

	/// <summary>
	/// Grows the feat array by one and registers the id; Dictionary.Add throws on a duplicate id.
	/// </summary>
	private void BeginFeat(string id, FeatType type)
	{
		if (feats == null)
			feats = new Feat[1];
		else
			Array.Resize(ref feats, feats.Length + 1);

		beginFeatIndex = feats.Length - 1;
		feats[beginFeatIndex].id = id;
		feats[beginFeatIndex].type = type;
		feats[beginFeatIndex].active = false;
		feats[beginFeatIndex].rewarded = false;
		feats[beginFeatIndex].conditionGroups = null;

		featIndices.Add(id, beginFeatIndex);
	}

	private void EndFeat()
	{
		beginFeatIndex = -1;
	}

	/// <summary>
	/// Restarts a feat's progress: each condition's start value becomes the event's current total,
	/// in memory and in storage, so counts read as zero afterwards. AddCondition does not read the
	/// stored value back for achievements.
	/// </summary>
	private void Internal_ClearData(int index)
	{
		string id = feats[index].id;
		ConditionGroup[] conditionGroups = feats[index].conditionGroups;

		for (int i = 0, cnt = conditionGroups.Length; i < cnt; i++)
		{
			for (int j = 0, cnt2 = conditionGroups[i].conditions.Length; j < cnt2; j++)
			{
				Condition cond = conditionGroups[i].conditions[j];
				int currValue = (conditionGroups[i].conditions[j].beginsAt = EncryptedPlayerPrefs.GetInt(GetEventKey(cond.evnt, cond.param), 0));
				EncryptedPlayerPrefs.SetInt(GetBeginsAtKey(id, cond.evnt, cond.param), currValue);
			}
		}
	}

	public void BeginAchievement(string id)
	{
		BeginFeat(id, FeatType.Achievement);
		feats[beginFeatIndex].active = true;
		feats[beginFeatIndex].rewarded = false;
	}

	public void BeginMission(string id)
	{
		BeginFeat(id, FeatType.Mission);
		// Missions restore their active and rewarded flags from storage; achievements are always
		// active.
		feats[beginFeatIndex].active = EncryptedPlayerPrefs.GetBool(id + kActiveSuffix, false);
		feats[beginFeatIndex].rewarded = EncryptedPlayerPrefs.GetBool(id + kRewardedSuffix, false);
	}

	/// <summary>
	/// Appends a group to the feat being built; it must follow a Begin call, and later AddCondition
	/// calls go into this group.
	/// </summary>
	public void BeginConditionGroup(ConditionGroupType groupType, int totalThreshold)
	{
		if (feats[beginFeatIndex].conditionGroups == null)
			feats[beginFeatIndex].conditionGroups = new ConditionGroup[1];
		else
			Array.Resize(ref feats[beginFeatIndex].conditionGroups, feats[beginFeatIndex].conditionGroups.Length + 1);

		beginFeatGroupIndex = feats[beginFeatIndex].conditionGroups.Length - 1;
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].type = groupType;
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].totalThreshold = totalThreshold;
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions = null;
	}

	public void BeginConditionGroup(ConditionGroupType groupType)
	{
		BeginConditionGroup(groupType, 0);
	}

	/// <summary>
	/// Registers the feat under the event key in featIds. A feat with several conditions on one
	/// event and parameter is listed that many times, so TrackEvent handles it once per listing.
	/// </summary>
	public void AddCondition(Event evnt, int param, int threshold)
	{
		int eventFourCC = GetEventFourCC(evnt, param);
		List<string> ids;

		if (!featIds.TryGetValue(eventFourCC, out ids))
		{
			ids = new List<string>();
			featIds.Add(eventFourCC, ids);
		}

		string id = feats[beginFeatIndex].id;
		ids.Add(id);

		if (feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions == null)
			feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions = new Condition[1];
		else
			Array.Resize(ref feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions, feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions.Length + 1);

		int condIndex = feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions.Length - 1;
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions[condIndex].evnt = evnt;
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions[condIndex].param = param;
		// Achievements count from the event's all-time total, while missions resume from the start
		// value stored by their last clear.
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions[condIndex].beginsAt = (feats[beginFeatIndex].type == FeatType.Achievement ? 0 : EncryptedPlayerPrefs.GetInt(GetBeginsAtKey(id, evnt, param), 0));
		feats[beginFeatIndex].conditionGroups[beginFeatGroupIndex].conditions[condIndex].threshold = threshold;
	}

	public void AddCondition(Event evnt, int param)
	{
		AddCondition(evnt, param, 0);
	}

	public void EndConditionGroup()
	{
		beginFeatGroupIndex = -1;
	}

	public void EndAchievement()
	{
		EndFeat();
	}

	/// <summary>
	/// For an active mission, sends its current progress once it is declared. Each group is run
	/// with its first condition's event and equal before and after totals, so only count and total
	/// are used.
	/// </summary>
	public void EndMission()
	{
		if (feats[beginFeatIndex].active)
		{
			int count = 0;
			int total = 0;
			ConditionGroup[] conditionGroups = feats[beginFeatIndex].conditionGroups;

			for (int i = 0, cnt = conditionGroups.Length; i < cnt; i++)
			{
				Condition cond = conditionGroups[i].conditions[0];
				int currValue = EncryptedPlayerPrefs.GetInt(GetEventKey(cond.evnt, cond.param), 0);
				ProcessConditionGroup(cond.evnt, cond.param, currValue, currValue, conditionGroups[i], ref count, ref total);
			}

			FeatData featData = new FeatData();
			featData.id = feats[beginFeatIndex].id;
			featData.count = count;
			featData.total = total;
			featData.rewarded = feats[beginFeatIndex].rewarded;
			gameObject.SendMessage("OnMissionUpdate", featData, SendMessageOptions.DontRequireReceiver);
			onMissionUpdate.Invoke(featData);
		}

		EndFeat();
	}

	public void ClearData(string id)
	{
		int index;

		if (!featIndices.TryGetValue(id, out index)) return;
		Internal_ClearData(index);
	}

	public bool IsActive(string id)
	{
		int index;

		if (!featIndices.TryGetValue(id, out index)) return false;
		return feats[index].active;
	}

	/// <summary>
	/// Clears progress first if asked, then stores the flag; only missions store it and send their
	/// progress on a switch from inactive to active.
	/// </summary>
	public void SetActive(string id, bool active, bool clearData)
	{
		int index;

		if (!featIndices.TryGetValue(id, out index)) return;
		if (clearData) Internal_ClearData(index);

		bool wasActive = feats[index].active;
		feats[index].active = active;
		
		if (feats[index].type == FeatType.Mission)
		{
			EncryptedPlayerPrefs.SetBool(id + kActiveSuffix, active);

			if (clearData)
			{
				EncryptedPlayerPrefs.SetBool(id + kRewardedSuffix, false);
				feats[index].rewarded = false;
			}

			if (!wasActive && active)
			{
				int count = 0;
				int total = 0;
				ConditionGroup[] conditionGroups = feats[index].conditionGroups;

				for (int i = 0, cnt = conditionGroups.Length; i < cnt; i++)
				{
					Condition cond = conditionGroups[i].conditions[0];
					int currValue = EncryptedPlayerPrefs.GetInt(GetEventKey(cond.evnt, cond.param), 0);
					ProcessConditionGroup(cond.evnt, cond.param, currValue, currValue, conditionGroups[i], ref count, ref total);
				}

				FeatData featData = new FeatData();
				featData.id = feats[index].id;
				featData.count = count;
				featData.total = total;
				featData.rewarded = feats[index].rewarded;
				gameObject.SendMessage("OnMissionUpdate", featData, SendMessageOptions.DontRequireReceiver);
				onMissionUpdate.Invoke(featData);
			}
		}
	}

	public void SetActive(string id, bool active)
	{
		// Activating also clears progress; deactivating keeps it.
		SetActive(id, active, active);
	}

	public void OnMissionRewarded(string id)
	{
		int index;

		if (!featIndices.TryGetValue(id, out index)) return;
		EncryptedPlayerPrefs.SetBool(id + kRewardedSuffix, true);
		feats[index].rewarded = true;
	}

	/// <summary>
	/// Adds increment to the stored total of the event, optionally flushing storage, then updates
	/// each active feat listening to it. The total grows even for feats skipped below.
	/// </summary>
	public void TrackEvent(Event evnt, int param, int increment, bool save)
	{
		string key = GetEventKey(evnt, param);
		int prevValue = EncryptedPlayerPrefs.GetInt(key, 0);
		int currValue = (prevValue + increment);
		EncryptedPlayerPrefs.SetInt(key, currValue);
		if (save) EncryptedPlayerPrefs.Save();

		List<string> ids;

		if (featIds.TryGetValue(GetEventFourCC(evnt, param), out ids))
		{
			foreach (string id in ids)
			{
				int index;

				if (!featIndices.TryGetValue(id, out index)) continue;

				// While either tutorial flag is set, missions are not updated but achievements
				// still are.
				bool isFirstTimeTutorialActive = Manager<StrawberryTutorialManager>.Get().firstTimeTutorial ||
					Manager<StrawberryTutorialManager>.Get().stickerTutorialActive;

				if (!feats[index].active ||
					(feats[index].type == FeatType.Mission && isFirstTimeTutorialActive)) continue;

				int count = 0;
				int total = 0;
				bool hasEventFinished = false;
				ConditionGroup[] conditionGroups = feats[index].conditionGroups;

				for (int i = 0, cnt = conditionGroups.Length; i < cnt; i++)
				{
					hasEventFinished |= ProcessConditionGroup(evnt, param, prevValue, currValue, conditionGroups[i], ref count, ref total);
				}

				// Listeners hear only of events that moved a group that was below its target;
				// count and total cover all groups of the feat.
				if (hasEventFinished)
				{
					FeatType featType = feats[index].type;
					FeatData featData = new FeatData();
					featData.id = id;
					featData.count = count;
					featData.total = total;
					featData.rewarded = feats[index].rewarded;

					switch (featType)
					{
						case FeatType.Achievement:
							gameObject.SendMessage("OnAchievementUpdate", featData, SendMessageOptions.DontRequireReceiver);
							onAchievementUpdate.Invoke(featData);
							break;

						case FeatType.Mission:
							gameObject.SendMessage("OnMissionUpdate", featData, SendMessageOptions.DontRequireReceiver);
							onMissionUpdate.Invoke(featData);
							break;
					}
				}
			}
		}
	}

	public void TrackEvent(Event evnt, int param, int increment)
	{
		TrackEvent(evnt, param, increment, true);
	}
	
	public void TrackEvent(Event evnt, int param)
	{
		TrackEvent(evnt, param, 1);
	}
	
	public void TrackEvent(Event evnt)
	{
		TrackEvent(evnt, 0, 1);
	}

	#endregion

#region Private

	/// <summary>
	/// Maps a packed event key to the ids of feats with a condition on it.
	/// </summary>
	Dictionary<int, List<string>> featIds = new Dictionary<int, List<string>>();
	/// <summary>
	/// Maps a feat id to its index in feats.
	/// </summary>
	Dictionary<string, int> featIndices = new Dictionary<string, int>();
	Feat[] feats;
	
	/// <summary>
	/// Index of the feat being built, and -1 outside a Begin/End pair.
	/// </summary>
	int beginFeatIndex = -1;
	int beginFeatGroupIndex;

	/// <summary>
	/// Reused buffers for building storage keys.
	/// </summary>
	StringBuilder keysBuilder;
	char[] fourcc;

#endregion
}
