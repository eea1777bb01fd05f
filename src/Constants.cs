/*
 * Holds names and numbers shared across the game: scene and tag strings, layer indices with their
 * bit masks, animation names, text tokens, analytics strings and a few gameplay tunings. Every
 * member is const except CLIENT_TYPE and COMBO_BUILDING_IDS. Those must be static readonly because
 * typeof results and arrays cannot be constants. Const values are copied into the code that uses
 * them at compile time, so a changed value reaches other assemblies only when they are rebuilt.
 */
using System;

/// <summary>
/// Game-wide constants: the client type, scene names, tags, physics layers and masks, animation
/// names, madlib tokens and the keys other systems store values under.
/// </summary>
public static class Constants
{
	// Client
	public static readonly Type CLIENT_TYPE = typeof(MonsterClient);
	public const string CLIENT_NAME = "MonsterClient";
	public const string CLIENT_CONFIG_APP_VERSION = "AppVersion";
	public const string CLIENT_CONFIG_REVISION = "Revision";
	public const string SAVED_SCENE_KEY = "SavedScene";

	// Scenes
	public const string PATCHING = "PatchingScene";
	public const string MAIN_MENU = "MainMenu";
	public const string CAVE = "Cave";
	public const string GLOBAL_MAP = "GlobalMap";
	public const string CREDITS = "Credits";
	public const string STARTING_SECTOR_DATA_TEMP_NAME = "Zone1_Sector001";

	// Tags
	public const string TAG_MONSTER = "Monster";
	public const string TAG_BUILDING = "Building";
	public const string TAG_HUMAN = "Human";
	public const string TAG_MINION = "Minion";
	public const string TAG_COLLIDEALL = "CollideAll";

	// Physics layers (ValidLayers) and their masks
	public const int UI_LAYER = 5;
	/// <summary>
	/// Layer constants are the ValidLayers values as ints. UI_LAYER is the only raw number here.
	/// </summary>
	public const int COLLISION_LAYER = (int)ValidLayers.COLLISION_LAYER;
	public const int ACTOR_LAYER = (int)ValidLayers.ACTOR_LAYER;
	public const int OBSTACLE_LAYER = (int)ValidLayers.OBSTACLE_LAYER;
	public const int HITBOX_LAYER = (int)ValidLayers.HITBOX_LAYER;
	public const int TARGET_LAYER = (int)ValidLayers.TARGET_LAYER;
	public const int AERIAL_LAYER = (int)ValidLayers.AERIAL_LAYER;
	public const int UNDERGROUND_LAYER = (int)ValidLayers.UNDERGROUND_LAYER;
	public const int FODDER_LAYER = (int)ValidLayers.FODDER_LAYER;
	public const int MOVEMENT_TRANSITION_LAYER = (int)ValidLayers.MOVEMENT_TRANSITION_LAYER;
	/// <summary>
	/// Each mask sets the single bit of its layer for physics queries; for example, a layer index
	/// of 8 gives 1 &lt;&lt; 8 = 256. Masks combine with |, and UI_LAYER has no mask.
	/// </summary>
	public const int COLLIDER_MASK = 1 << COLLISION_LAYER;
	public const int ACTOR_MASK = 1 << ACTOR_LAYER;
	public const int OBSTACLE_MASK = 1 << OBSTACLE_LAYER;
	public const int TARGETING_MASK = 1 << TARGET_LAYER;
	public const int AERIAL_MASK = 1 << AERIAL_LAYER;
	public const int UNDERGROUND_MASK = 1 << UNDERGROUND_LAYER;
	public const int FODDER_MASK = 1 << FODDER_LAYER;
	public const int MOVEMENT_TRANSITION_MASK = 1 << MOVEMENT_TRANSITION_LAYER;

	// Animation parameters and states
	public const string DEATH = "Death";
	public const string FALL = "Fall";
	public const string DIRECTION = "Direction";
	public const string VOLT = "Volt";
	/// <summary>
	/// ANIMATION_IDLE_NAME and ANIMATION_IDLE_STATE hold the same string, but changing one does not
	/// change the other.
	/// </summary>
	public const string ANIMATION_IDLE_NAME = "Idle";
	public const string ANIMATION_IDLE_STATE = "Idle";
	public const string ANIMATION_MOVE_STATE = "Move";
	public const string ANIMATION_WEAPON_IDLE_STATE = "WeaponIdle";
	public const string ANIMATION_WEAPON_MOVE_STATE = "WeaponMove";
	public const string ANIMATION_ABILITY_IDLE_STATE = "AbilityIdle";
	public const string ANIMATION_ABILITY_MOVE_STATE = "AbilityMove";
	public const string ANIMATION_ABILITY_01_IDLE_STATE = "Ability01Idle";
	public const string ANIMATION_ABILITY_01_MOVE_STATE = "Ability01Move";
	public const string ANIMATION_ABILITY_02_IDLE_STATE = "Ability02Idle";
	public const string ANIMATION_ABILITY_02_MOVE_STATE = "Ability02Move";
	public const float ANIMATION_BLEND_TIME = 0.1f;
	public const float ANIMATION_EPSILON = 0.01f;
	public const float ANIMATION_EVENT_CLEAR_EPSILON = 0.1f;

	// Madlib tokens
	public const string TOKEN_COUNT = "COUNT";
	public const string TOKEN_NAME = "NAME";
	public const string TOKEN_CURRENCY = "CURRENCY";
	public const string TOKEN_RANK = "RANK";
	public const string TOKEN_MEDAL_CHALLENGE = "CHALLENGE";

	// Analytics request origins
	public const string ETL_TUTORIAL_REWARD_STRING = "TutorialReward";
	public const string ETL_ENERGY_REFILL_STRING = "EnergyRefill";
	public const string ETL_DAILY_REWARD_STRING = "DailyReward";

	// Gameplay
	public const string PROJECTILE_TARGET_TRANSFORM = "ProjectileTarget";
	public const int COMMAND_QUEUE_DEPTH = 3;
	public const float TARGET_SEARCH_RADIUS = 2.0f;
	/// <summary>
	/// Empty, so every search of it finds nothing. Being readonly fixes the array reference, not
	/// its elements.
	/// </summary>
	public static readonly int[] COMBO_BUILDING_IDS = new int[0];
}
