/*
 * Keeps missions read from XML, arranged as tiers that hold groups of missions, and picks at most
 * one active mission per tier. ReadMissionsXml flattens every mission into one array ordered by
 * tier, then by group within the tier, and records per-tier base offsets and per-group begin and
 * end offsets. GetNewMissions uses those offsets to pick a random playable mission from a chosen
 * group for each tier. Init registers each mission's conditions with StrawberryFeats and records
 * the missions it reports as active. Progress comes back through OnMissionUpdate, and a stored
 * flag switches selection from the "FirstMissions" group to random groups once all active missions
 * are rewarded.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using DALTETEC.XML;

public class StrawberryMissions : Manager< StrawberryMissions >
{
	/// <summary>
	/// GetClassFromString turns a member's position in Enum.GetNames back into a value, which only
	/// matches while the members keep their default sequential values.
	/// </summary>
	public enum Class
	{
		CollectFruits,
		CollectCoins,
		CatchAnyBoost,
		CatchButterflies,
		CatchRainbows,
		CatchWateringcans,
		JumpOver,
		Slopes,
		JumpOn,
		SlideUnder,
		MetersAny,
		MetersRight,
		MetersLeft,
		MetersCenter,
		LanesChange,
		BuyFruitCrates,
		BuyOutfits,
		UpgradeAnyBoost,
		BakeAny
	}

	public enum MissionStates
	{
		InProgress,
		Completed,
		Rewarded
	}
	
	/// <summary>
	/// Key of the stored flag that OnMissionRewarded sets and that GetNewMissions and
	/// ShouldShowNotificationAtStart read to choose their behaviour.
	/// </summary>
	public const string kFirstMissionsDoneKey = "fmd";

	public static StrawberryMissions Instance
	{
		get
		{
			return Manager< StrawberryMissions >.Get();
		}
	}

	/// <summary>
	/// Lower-cased enum member names, built lazily, whose array position equals the Class value.
	/// </summary>
	protected string[] classesNames;

	protected Tier[] tiers;
	protected Group[] groups;
	protected Mission[] missions;
	/// <summary>
	/// Maps mission id to its position in missions; filled only by ReadMissionsXml.
	/// </summary>
	protected Dictionary< string, int > missionIndexById;
	/// <summary>
	/// One slot per tier holding an index into missions, or -1 when the tier has no active mission.
	/// </summary>
	protected int[] activeMissionIndices;

	/// <summary>
	/// Must run before GetClassFromString, which searches this array; ReadMissionsXml calls it
	/// first.
	/// </summary>
	protected void GetClassesNames ()
	{
		if ( classesNames == null )
		{
			classesNames = Enum.GetNames( typeof( Class ) );
			for ( int i = 0, n = classesNames.Length; i < n; i++ )
			{
				classesNames[ i ] = classesNames[ i ].ToLower();
			}
		}
	}

	protected Class GetClassFromString ( string clazz )
	{
		// Matching is case-insensitive because both sides are lower-cased. An unknown name yields
		// (Class)-1, which matches no case below, so no conditions are registered and
		// MissionIsValid returns true.
		int index = Array.IndexOf( classesNames, clazz.ToLower() );
		return ( Class )index;
	}

	/// <summary>
	/// Only the outfit and boost-upgrade classes can become unplayable, when the shop has nothing
	/// left to buy or upgrade. Every other class counts as valid.
	/// </summary>
	protected bool MissionIsValid ( Mission mission )
	{
		bool isValid = true;
		
		switch ( mission.clazz )
		{
		case Class.BuyOutfits:
			
			isValid = StrawberryDataLoader.Instance.CanBuyAnyDress();
			
			break;
			
		case Class.UpgradeAnyBoost:
			
			isValid = StrawberryBoostsManager.Instance.CanUpgradeAnyBoost();
			
			break;
		}
		
		return isValid;
	}

	/// <summary>
	/// Single-condition classes pass the target n to AddCondition. Multi-condition classes pass n
	/// to BeginConditionGroup, so the target applies to the group as a whole. Every branch must
	/// keep its Begin and End calls paired inside BeginMission and EndMission.
	/// </summary>
	protected void RegisterMission ( StrawberryFeats feats, Mission mission )
	{
		feats.BeginMission( mission.id );

		switch ( mission.clazz )
		{
		case Class.CollectFruits:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.GatherCurrencyForMissions, 1, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.CollectCoins:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.GatherCurrencyForMissions, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.CatchAnyBoost:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 1 );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 2 );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 4 );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 5 );
			feats.EndConditionGroup();
			
			break;
		case Class.CatchButterflies:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 2, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.CatchRainbows:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 4, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.CatchWateringcans:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.TakeBoost, 5, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.JumpOver:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.JumpOverObstacle, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.Slopes:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.TakeSlidePlant, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.JumpOn:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			feats.AddCondition( StrawberryFeats.Event.JumpOnObstacle, 1 );
			feats.AddCondition( StrawberryFeats.Event.JumpOnObstacle, 3 );
			feats.EndConditionGroup();
			
			break;
		case Class.SlideUnder:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.SlideUnderObstacle, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.MetersAny:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 0 );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 1 );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 2 );
			feats.EndConditionGroup();
			
			break;
		case Class.MetersRight:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 2, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.MetersLeft:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.MetersCenter:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.MetersForMissions, 1, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.LanesChange:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum );
			feats.AddCondition( StrawberryFeats.Event.LaneChange, 0, mission.n );
			feats.EndConditionGroup();
			
			break;
		case Class.BuyFruitCrates:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			// One condition is added per FruitType value, so a new fruit type adds a condition
			// without touching this code.
			foreach ( TorroVex.Shop.FruitType fruitType in Enum.GetValues( typeof( TorroVex.Shop.FruitType ) ) )
			{
				feats.AddCondition( StrawberryFeats.Event.BuyFruitCrate, ( int )fruitType );
			}
			feats.EndConditionGroup();
			
			break;
		case Class.BuyOutfits:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			foreach ( TorroVex.Shop.FruitType fruitType in Enum.GetValues( typeof( TorroVex.Shop.FruitType ) ) )
			{
				feats.AddCondition( StrawberryFeats.Event.BuyOutfit, ( int )fruitType );
			}
			feats.EndConditionGroup();
			
			break;
		case Class.UpgradeAnyBoost:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			feats.AddCondition( StrawberryFeats.Event.UpgradeBoost, 1 );
			feats.AddCondition( StrawberryFeats.Event.UpgradeBoost, 2 );
			feats.AddCondition( StrawberryFeats.Event.UpgradeBoost, 4 );
			feats.AddCondition( StrawberryFeats.Event.UpgradeBoost, 5 );
			feats.EndConditionGroup();
			
			break;
		case Class.BakeAny:
			
			feats.BeginConditionGroup( StrawberryFeats.ConditionGroupType.AndOrSum, mission.n );
			// One condition is added per cookbook type, in the same way as the fruit loops above.
			foreach ( var cookBookType in Enum.GetValues( typeof( StrawberryRecipesManager.CookbookTypes ) ) )
			{
				feats.AddCondition( StrawberryFeats.Event.Bake, ( int )cookBookType );
			}
			feats.EndConditionGroup();
			
			break;
		}
		
		feats.EndMission();
	}

	/// <summary>
	/// Fills a caller-owned array with one copy per tier, creating it or resizing it to the tier
	/// count. The copies are not linked to the stored missions.
	/// </summary>
	public void GetActiveMissions ( ref Mission[] activeMissions )
	{
		int index = 0;
		int n = tiers.Length;

		if ( activeMissions == null )
		{
			activeMissions = new Mission[ n ];
		}
		if ( activeMissions.Length != n )
		{
			Array.Resize( ref activeMissions, n );
		}
		for ( ; index < n; index++ )
		{
			if ( activeMissionIndices[ index ] == -1 )
			{
				// Only id is cleared, so the other fields keep whatever the reused array held;
				// callers should test isValid.
				activeMissions[ index ].id = null;
			}
			else
			{
				activeMissions[ index ] = missions[ activeMissionIndices[ index ] ];
			}
		}
	}

	/// <summary>
	/// Each tier's active mission is switched off and back on in StrawberryFeats; tiers without a
	/// mission are skipped.
	/// </summary>
	public void ClearActiveMissions ()
	{
		for ( int i = 0, n = tiers.Length; i < n; i++ )
		{
			if ( activeMissionIndices[ i ] == -1 )
			{
				continue;
			}
			StrawberryFeats.Instance.SetActive( missions[ activeMissionIndices[ i ] ].id, false );
			StrawberryFeats.Instance.SetActive( missions[ activeMissionIndices[ i ] ].id, true );
		}
	}

	public void ClearSingleRunActiveMissions ()
	{
		for ( int i = 0, n = tiers.Length; i < n; i++ )
		{
			if ( activeMissionIndices[ i ] == -1 )
			{
				continue;
			}
			
			Mission mission = missions[ activeMissionIndices[ i ] ];
			
			// Only unfinished, unrewarded single-run missions lose their progress; finished ones
			// keep it so they can still be rewarded.
			if ( !mission.singleRun || mission.rewarded || mission.count >= mission.n )
			{
				continue;
			}
			
			StrawberryFeats.Instance.ClearData( mission.id );
			
			// count is not set, so it takes FeatData's default; total and rewarded carry over from
			// the stored mission.
			StrawberryFeats.FeatData data = new StrawberryFeats.FeatData()
			{
				id = mission.id,
				total = mission.total,
				rewarded = mission.rewarded
			};
			
			OnMissionUpdate( data );
		}
	}

	/// <summary>
	/// Replaces all previous tiers, groups, missions and id mappings. Each child of node is a tier,
	/// each tier child is a group, and each group child is a mission.
	/// </summary>
	public void ReadMissionsXml ( XMLNode node )
	{
		GetClassesNames();

		tiers = new Tier[ node.children.Count ];
		groups = new Group[ 0 ];
		missions = new Mission[ 0 ];
		missionIndexById = new Dictionary< string, int >();
		activeMissionIndices = new int[ tiers.Length ];

		int tierIndex = 0;
		int missionIndex = 0;

		foreach ( XMLNode tierNode in node.children )
		{
			string tierId = tierNode.GetAttributeAsString( "id" );

			tiers[ tierIndex ].id = tierId;

			int tierBaseOffset;

			tiers[ tierIndex ].baseOffset = tierBaseOffset = missionIndex;

			int groupIndex;

			foreach ( XMLNode groupNode in tierNode.children )
			{
				string groupId = groupNode.GetAttributeAsString( "id" );
				
				// Groups are matched by id across tiers, so the same id in several tiers shares
				// one Group entry with per-tier offsets.
				groupIndex = Array.FindIndex( groups, ( Group g ) => { return g.id.Equals( groupId ); } );
				
				if ( groupIndex == -1 )
				{
					groupIndex = groups.Length;
					Array.Resize( ref groups, groupIndex + 1 );
					groups[ groupIndex ].id = groupId;
					// Offset arrays are sized to the tier count when the group is first seen.
					// Tiers where the group never appears keep 0 and 0, so TierIsValid returns
					// false for them.
					groups[ groupIndex ].tierOffsetsBegin = new int[ tiers.Length ];
					groups[ groupIndex ].tierOffsetsEnd = new int[ tiers.Length ];
				}

				// Offsets are relative to the tier's base. For example, a tier starting at mission
				// 10 whose group begins at mission 14 stores 4 here, and 7 as the end after three
				// missions.
				groups[ groupIndex ].tierOffsetsBegin[ tierIndex ] = missionIndex - tierBaseOffset;
				
				foreach ( XMLNode missionNode in groupNode.children )
				{
					Array.Resize( ref missions, missionIndex + 1 );
					
					missions[ missionIndex ].index = missionIndex;

					string missionId;

					missions[ missionIndex ].id = missionId = missionNode.GetAttributeAsString( "id" );

					missions[ missionIndex ].n				= missionNode.GetAttributeAsInt( "n" );
					missions[ missionIndex ].clazz			= GetClassFromString( missionNode.GetAttributeAsString( "class" ) );
					missions[ missionIndex ].singleRun		= missionNode.GetAttributeAsBool( "singleRun", false );
					missions[ missionIndex ].tierIndex		= tierIndex;
					missions[ missionIndex ].groupIndex		= groupIndex;

					// Dictionary.Add throws on a repeated mission id; the post-increment moves to
					// the next array slot.
					missionIndexById.Add( missionId, missionIndex++ );
				}

				groups[ groupIndex ].tierOffsetsEnd[ tierIndex ] = missionIndex - tierBaseOffset;
			}

			// Every tier starts with no active mission until Init or GetNewMissions sets one.
			activeMissionIndices[ tierIndex ] = -1;

			tierIndex++;
		}
	}

	/// <summary>
	/// Needs ReadMissionsXml first, since it walks missions and writes activeMissionIndices by
	/// tierIndex.
	/// </summary>
	public void Init ()
	{
		StrawberryFeats feats = StrawberryFeats.Instance;

		int index = 0;
		
		foreach ( Mission mission in missions )
		{
			RegisterMission( feats, mission );

			if ( feats.IsActive( mission.id ) )
			{
				// If StrawberryFeats reports several missions active in one tier, the last one in
				// array order wins.
				activeMissionIndices[ mission.tierIndex ] = index;

				// The foreach variable is a copy, so the stored element is read again by index.
				Mission m = missions[ index ];
				
				if ( m.singleRun && !m.rewarded && m.count < m.n )
				{
					feats.ClearData( mission.id );
					
					// Mission is a struct, so the array element and the local copy sent below are
					// reset separately.
					missions[index].count = 0;
					
					m.count = 0;
					
					StrawberryFeats.FeatData data = new StrawberryFeats.FeatData()
					{
						id = m.id,
						count = m.count,
						total = m.total,
						rewarded = m.rewarded
					};
					
					OnMissionUpdate( data );
				}
			}

			index++;
		}
	}
	
	public bool FirstMissionsDone ()
	{
		return EncryptedPlayerPrefs.GetBool( kFirstMissionsDoneKey, false );
	}

	/// <summary>
	/// The out value is a tier index, not a mission index. Finished or rewarded missions are
	/// skipped, and only tiers 0 to 2 can be chosen.
	/// </summary>
	public bool ShouldShowNotificationAtStart ( bool wouldShowReceipe, out int missionIndex )
	{
		missionIndex = -1;

		bool firstMissionsDone = EncryptedPlayerPrefs.GetBool( kFirstMissionsDoneKey, false );

		if ( ( firstMissionsDone ) && ( wouldShowReceipe ) )
		{
			return false;
		}

		float maxProgress = 0f;

		foreach ( int activeMissionIndex in activeMissionIndices )
		{
			if ( activeMissionIndex == -1 )
			{
				continue;
			}

			Mission mission = missions[ activeMissionIndex ];
			
			if ( ( mission.rewarded ) || ( mission.count >= mission.n ) )
			{
				continue;
			}

			// Example: count 4 of n 5 gives 0.8; the clamp keeps any count above n at 1.
			float progress = Mathf.Clamp01( ( float )missions[ activeMissionIndex ].count / ( float )mission.n );

			// Tiers arrive in order, so an unfinished tier 0 is taken first. Tier 1 replaces it
			// only at 80% progress or more and at least tier 0's progress. Tier 2 is used only
			// when nothing else was chosen. Example: with tier 0 rewarded and tier 1 at 5 of 10,
			// tier 1 is chosen.
			switch ( mission.tierIndex )
			{
			case 0:
				
				maxProgress = progress;
				
				missionIndex = mission.tierIndex;
				
				break;
			case 1:
				
				if ( ( missionIndex == -1 ) || ( ( progress >= maxProgress ) && ( progress >= 0.8f ) ) )
				{
					maxProgress = progress;

					missionIndex = mission.tierIndex;
				}

				break;
			case 2:

				if ( missionIndex == -1 )
				{
					maxProgress = progress;

					missionIndex = mission.tierIndex;
				}

				break;
			}
		}

		return ( missionIndex > -1 );
	}

	/// <summary>
	/// Deactivates all missions, then picks and activates one per tier and records it in
	/// activeMissionIndices.
	/// </summary>
	public void GetNewMissions ()
	{
		// deactivate all missions

		foreach ( Mission mission in missions )
		{
			StrawberryFeats.Instance.SetActive( mission.id, false );
		}

		// prepare

		bool firstMissionsDone = EncryptedPlayerPrefs.GetBool( kFirstMissionsDoneKey, false );

		int firstMissionsGroupIndex;

		for ( firstMissionsGroupIndex = 0; firstMissionsGroupIndex < groups.Length; firstMissionsGroupIndex++ )
		{
			// The first group whose id starts with "FirstMissions" is used for every tier until
			// the first missions are done. If no group matches, firstMissionsGroupIndex ends equal to
			// groups.Length.
			if ( groups[ firstMissionsGroupIndex ].id.IndexOf( "FirstMissions" ) == 0 )
			{
				break;
			}
		}

		int tierIndex = 0;
		int tierN = tiers.Length;
		
		// Bit 4 starts set, so the group at index 4 is never picked once the first missions are
		// done. Each picked group sets its own bit, so no two tiers share a group in one call.
		int finalGroupFlags = 16;

		for ( ; tierIndex < tierN; tierIndex++ )
		{
			// The integer Random.Range excludes its upper bound, giving 0 to 999 before the
			// modulo.
			int group = ( firstMissionsDone ) ? ( UnityEngine.Random.Range( 0, 1000 ) % groups.Length ) : ( firstMissionsGroupIndex );
			int groupFlag = 1 << group;

			if ( firstMissionsDone )
			{
				// Probes forward, wrapping, past the FirstMissions group, groups already used, and
				// groups with no missions in this tier.
				while ( ( firstMissionsGroupIndex == group ) || ( ( finalGroupFlags & groupFlag ) == groupFlag ) || ( !groups[ group ].TierIsValid( tierIndex ) ) )
				{
					group = ( group + 1 ) % groups.Length;
					groupFlag = 1 << group;
				}

				finalGroupFlags |= groupFlag;
			}
			
			// Example: tier base 10, group begin 4, end 7 gives offset 14 and size 3; a roll of
			// 742 gives 742 % 3 = 1, so mission 15.
			int offset = tiers[ tierIndex ].baseOffset + groups[ group ].tierOffsetsBegin[ tierIndex ];
			int groupSize = groups[ group ].tierOffsetsEnd[ tierIndex ] - groups[ group ].tierOffsetsBegin[ tierIndex ];

			int randomMission = UnityEngine.Random.Range( 0, 1000 ) % groupSize;

			// Steps forward through the group, wrapping at the end, until the mission can be
			// played now (for example, a dress or boost upgrade is still available). When none
			// of the group can, the tier has no mission.
			int missionsLeft = groupSize;

			while ( !MissionIsValid( missions[ offset + randomMission ] ) && --missionsLeft > 0 )
			{
				randomMission = ( randomMission + 1 ) % groupSize;
			}

			if ( missionsLeft == 0 )
			{
				activeMissionIndices[ tierIndex ] = -1;
				continue;
			}
		
			activeMissionIndices[ tierIndex ] = offset + randomMission;

			string missionId = missions[ offset + randomMission ].id;

			StrawberryFeats.Instance.SetActive( missionId, true );
		}
	}
	
	/// <summary>
	/// index is a position in missions. Once the flag is set, later calls only mark the mission
	/// rewarded.
	/// </summary>
	public void OnMissionRewarded ( int index )
	{
		missions[ index ].rewarded = true;
		
		bool firstMissionsDone = EncryptedPlayerPrefs.GetBool( kFirstMissionsDoneKey, false );

		if ( firstMissionsDone )
		{
			return;
		}

		bool allCompleted = true;
		
		// The flag is stored only when the active mission of every tier has been rewarded.
		foreach ( int activeMissionIndex in activeMissionIndices )
		{
			if ( !missions[ activeMissionIndex ].rewarded )
			{
				allCompleted = false;
				break;
			}
		}
		
		if ( allCompleted )
		{
			EncryptedPlayerPrefs.SetBool( kFirstMissionsDoneKey, true );
		}
	}
	
	/// <summary>
	/// Ids not loaded from XML are ignored. Completion is measured against total from
	/// StrawberryFeats, not n, and the popup and tracking run only on the update that first reaches
	/// it.
	/// </summary>
	private void OnMissionUpdate ( StrawberryFeats.FeatData data )
	{
		int index;
		
		if ( !missionIndexById.TryGetValue( data.id, out index ) )
		{
			return;
		}

		bool wasCompleted = ( missions[ index ].count >= missions[ index ].total );
		
		missions[ index ].count = data.count;
		missions[ index ].total = data.total;
		missions[ index ].rewarded = data.rewarded;

		bool isCompleted = ( missions[ index ].count >= missions[ index ].total );
		
		if ( ( isCompleted ) && ( !wasCompleted ) )
		{
			if ( StrawberryOmniataManager.Instance != null )
			{
				// Tier 0 and any tier above 2 report "easy"; tiers 1 and 2 report "long" and
				// "single_run".
				string missionType = "easy"; // 0
				
				switch ( missions[ index ].tierIndex )
				{
				case 1:
					missionType = "long";
					break;
				case 2:
					missionType = "single_run";
					break;
				}
				// The stored mission was updated above, so the one just completed is included in
				// this count.
				int performed = 0;
				StrawberryMissions.Mission[] activeMissions = null;
				StrawberryMissions.Instance.GetActiveMissions ( ref activeMissions );
				foreach ( StrawberryMissions.Mission mission in activeMissions ) 
				{
					bool isCompletedMission = ( mission.count >= mission.total );
					if ( isCompletedMission )
						performed++;
				}
				if ( StrawberryOmniataManager.Instance != null ) {
					StrawberryOmniataManager.Instance.TrackDailyMission( missionType, performed );
				}
			}

			// GetComponentsInChildren with true also finds inactive components; the first one
			// found receives the mission.
			UINotifyMissionCompleted notifyMissionCompleted = Manager< UIRoot >.Get().GetComponentsInChildren< UINotifyMissionCompleted >( true )[ 0 ];
			
			notifyMissionCompleted.AddMissionToShow( missions[ index ] );
			
			Manager<UIManager>.Get().EnqueuePopup( "NotifyMissionCompleted" );
		}
	}

	/// <summary>
	/// A value type, so every copy handed out (GetActiveMissions, foreach, locals) is separate from
	/// the stored array.
	/// </summary>
	public struct Mission
	{
		public int index;
		public string id;
		public int n;
		public Class clazz;
		public bool singleRun;
		public int tierIndex;
		public int groupIndex;
		/// <summary>
		/// count and total are written only from StrawberryFeats data or reset to zero here.
		/// </summary>
		public int count;
		public int total;
		public bool rewarded;

		/// <summary>
		/// False for the cleared slots that GetActiveMissions produces for tiers without a mission.
		/// </summary>
		public bool isValid
		{	get
			{	return id != null;	}
		}
	}

	protected struct Group
	{
		public string id;
		public int[] tierOffsetsBegin;
		public int[] tierOffsetsEnd;
		
		/// <summary>
		/// True when the group holds at least one mission in that tier.
		/// </summary>
		public bool TierIsValid ( int tierIndex )
		{
			return ( tierOffsetsEnd[ tierIndex ] - tierOffsetsBegin[ tierIndex ] > 0 );
		}
	}

	protected struct Tier
	{
		public string id;
		/// <summary>
		/// Position in missions of the tier's first mission; group offsets are added to it.
		/// </summary>
		public int baseOffset;
	}
}
