/// <summary>
/// String constants for analytics: event names, parameter keys, and page, popup, recipe and product
/// values. They fit the event-name and string-dictionary shape of OmniataImplementation.TrackEvent.
/// The string values, not the identifiers, are the data, so renaming a constant changes nothing
/// emitted, while editing a value changes the text that is recorded. Because they are const, each
/// value is copied into the compiled code that uses it, so changing one requires rebuilding those
/// callers.
/// </summary>
public static class OmniataIds
{
	// Events.
	public const string Evt_Purchase = "om_revenue";
	public const string Evt_Hacker_Purchase = "mc_wrong_purchase";
	
	public const string Evt_User = "om_user";
	public const string Evt_Info = "mc_info";
	public const string Evt_Recipe = "mc_recipe";
	public const string Evt_Run = "mc_run";
	public const string Evt_SessionEnd = "mc_session_finished";
	public const string Evt_UiMenu = "mc_ui_menu";
	public const string Evt_UiPopup = "mc_ui_popup";
	public const string Evt_VirtualPurchase = "mc_virtual_purchase";
	public const string Evt_SaveMe = "mc_save_me";
	public const string Evt_TutorialStep = "mc_tutorial";
	public const string Evt_VideoAds = "mc_video_ads";
	public const string Evt_DailyMission = "mc_mission";
	public const string Evt_DailyBonus = "mc_daily_bonus";
	public const string Evt_StikerSticked = "mc_sticker";
	public const string Evt_StateChange = "mc_state_change";
	public const string Evt_Economy = "mc_sticker_economy";
	public const string Evt_iCloudRestore = "mc_icloud_restore";
	
	// Parameters.
	public const string Param_Coins = "coins";
	/// <summary>
	/// This is not a complete key: it ends in an underscore and needs a suffix appended before it
	/// can be used as a key.
	/// </summary>
	public const string Param_Fruits_Prefix = "fruits_";
	
	public const string Param_PromotionId = "promotion_id";
	public const string Param_ProductId = "product_id";
	public const string Param_CurrencyCode = "currency_code";
	
	public const string Param_Dob = "dob";
	public const string Param_FacebookId = "facebook_id";
	public const string Param_Gender = "gender";
	/// <summary>
	/// Here and in Param_UserIsHacker the key text (user_state, user_var) does not match the
	/// identifier, so trace a key back to its constant by value, not by name.
	/// </summary>
	public const string Param_Jailbroken = "user_state";
	public const string Param_GameVersion = "game_version";
	public const string Param_UserIsHacker = "user_var";
	public const string Param_iCloudIsEnabled = "icloud_is_enabled";
	
	public const string Param_NumColorChanges = "n_of_color_changes";
	public const string Param_NumUndo = "n_of_undo";
	public const string Param_NumClearAll = "n_of_clear_all";
	public const string Param_PhotoTaken = "photo_taken";
	public const string Param_RecipeType = "recipe_type";
	
	public const string Param_Character = "character_used";
	public const string Param_CoinsCollected = "coins_collected";
	public const string Param_CoinsSpawned = "coins_spawned";
	public const string Param_DistanceCovered = "distance_covered";
	public const string Param_FruitCollected = "fruit_collected";
	public const string Param_FruitSpawned = "fruit_spawned";
	public const string Param_KillingObstacle = "killing_obstacle";
	public const string Param_PuppyUsed = "puppy_used";
	public const string Param_RunTime = "run_time";
	public const string Param_BlueStickerTaken = "blue_stickerpack_taken";
	
	public const string Param_PreviousState = "previous_state";
	public const string Param_StateTime = "state_time";
	
	public const string Param_TutorialStep = "tutorial_step";
	
	/// <summary>
	/// The key text says watched while the identifier says completed.
	/// </summary>
	public const string Param_VideoAdsCompleted = "video_ads_watched";
	
	public const string Param_DailyMissionType = "daily_mission_type";
	public const string Param_DailyCompleted = "daily_missions_completed";
	public const string Param_Day = "day";
	
	public const string Param_StickerPageCompleted = "sticker_page_completed";
	public const string Param_StickerId = "sticker_id";
	public const string Param_StickerType = "sticker_type";
	
	/// <summary>
	/// This has the same text, type, as Param_SaveMeType, so the two cannot be separate entries in
	/// one parameter dictionary. A Dictionary indexer would overwrite the first, and Add would
	/// throw on the second.
	/// </summary>
	public const string Param_EconomyEventType = "type";
	
	public const string Param_iCloudRestoredSuccessfully = "restored_successfully";
	
	public const string Param_SessionTime = "session_time";
	public const string Param_NumRuns = "n_of_runs";
	
	public const string Param_SoundOn = "sound_on";
	public const string Param_MusicOn = "music_on";
	
	public const string Param_Menu = "menu";
	public const string Param_Popup = "popup";
	
	public const string Param_SoftCurrency = "soft_currency";
	public const string Param_Total = "total";
	
	// SaveMe Events
	public const string Param_SaveMeCount = "number";
	public const string Param_SaveMeClicked = "clicked";
	public const string Param_SaveMeInAppPurch = "iAP";
	public const string Param_SaveMeType = "type";
	public const string Param_SaveMeTimePassed = "time_passed";
	public const string Param_SaveMeTimeRemaining = "time_remaining";
	
	
	// Pages and popups.
	public const string Page_StartPage = "start_page";
	public const string Page_Shop_Character = "shop_character";
	public const string Page_Shop_Boost = "shop_boost";
	public const string Page_Shop_Puppy = "shop_puppy";
	public const string Page_Shop_Fruit = "shop_fruit";
	public const string Page_CookbookCategories = "cookbook_categories";
	public const string Page_InApp = "inapp";
	public const string Page_Reward = "reward";
	public const string Page_Ingame = "ingame";
	
	public const string Page_Cookbook_Cupcakes = "cookbook_cupcakes";
	public const string Page_Cookbook_Cakes = "cookbook_cakes";
	public const string Page_Cookbook_IceCream = "cookbook_icecream";
	public const string Page_Cookbook_SpecialCakes = "cookbook_special_cakes";
	public const string Page_Cook_Lab = "cook_lab";
	
	public const string Popup_UnlockedItems = "unlocked_items";
	public const string Popup_NotEnough_Coins = "not_enough_coins";
	public const string Popup_NotEnough_Fruits = "not_enough_fruits";
	public const string Popup_UnlockCharacters = "unlock_characters";
	public const string Popup_GoodLuck = "good_luck";
	public const string Popup_Notification = "notification";
	public const string Popup_Options = "options";
	public const string Popup_Pause = "pause";
	public const string Popup_CurrentRecipe = "current_recipe";
	public const string Popup_AreYouSure_ResetCake = "are_you_sure_reset_cake";
	public const string Popup_AreYouSure_GoToShop = "are_you_sure_go_to_shop";
	public const string Popup_AreYouSure_RestartGame = "are_you_sure_restart_game";
	public const string Popup_AreYouSure_GoToStartPage = "are_you_sure_go_to_start_page";
	public const string Popup_AreYouSure_GoToCategories = "are_you_sure_go_to_categories";
	public const string Popup_AreYouSure_GoToInappPage = "are_you_sure_go_to_inapp_page";
	public const string Popup_CakePanel = "cake_panel";
	public const string Popup_ShopPanel = "shop_panel";
	public const string Popup_PacksPanel = "packs_panel";
	public const string Popup_SaveMe = "save_me";
	
	public const string Recipe_Type_Cupcake = "cupcake";
	public const string Recipe_Type_Cake = "cake";
	public const string Recipe_Type_IceCream = "icecream";
	public const string Recipe_Type_SpecialCake = "special_cake";
	
	// SaveMe
	public const string Product_Id_SaveMe 	= "save_me";
}
