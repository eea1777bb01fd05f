/// <summary>
/// Identifiers for the messages passed between game objects, covering touch and key input, combat
/// hits and damage, abilities, objectives, waves, scene changes and revive purchases. No value is
/// assigned explicitly, so each member's number is its position counted from EVENT_DEATH at 0.
/// Inserting or reordering members therefore renumbers every member after it, which matters
/// wherever these numbers are stored or compared as integers. The trailing brace comments record
/// the payload a sender attaches to that event, such as a float duration for EVENT_ON_STUN, or a
/// direction, speed, duration and height for EVENT_ON_KNOCKBACK.
/// </summary>
public enum Events
{
    EVENT_DEATH, // specifically for deletion of the GameObject that Actor has been attached to
    EVENT_HANDLE_DRAG,
    EVENT_HANDLE_DRAG_END,
    EVENT_HANDLE_TAP,
    EVENT_HANDLE_CONTINUOUS_SWIPING,
    EVENT_HANDLE_LONG_TAP,
    EVENT_HANDLE_DOUBLE_TAP,
    EVENT_HANDLE_DOUBLE_TAP_BEGIN,
    EVENT_HANDLE_TOUCH_DOWN,
    EVENT_HANDLE_TOUCH,
    EVENT_HANDLE_MULTI_TOUCH_DOWN,
    EVENT_HANDLE_MULTI_TOUCH_UP,
    EVENT_KEYPRESS,
    EVENT_MOVE,
    EVENT_ON_ABILITIES_INIT,                //{ float DEPRECATED }
    EVENT_ON_ATTACK,
    EVENT_ON_COMBO_BREAK,
    EVENT_ON_DESELECT_OBJECT,
    EVENT_ON_DAMAGE,                        // { DamageData damageData}
    EVENT_ON_HIT,
    EVENT_ON_HIT_NORMAL,
    EVENT_ON_HIT_LARGE,
    EVENT_ON_SELECT_OBJECT,
    EVENT_ON_SKIN_ATTACHED,
    EVENT_ON_PULSE_ATTACK,
    EVENT_ON_PULSE_DAMAGE,
    EVENT_ON_TARGET_SET,                    // { Actor actTarget }
    EVENT_ON_OBJECTIVE_UPDATED,
    EVENT_ON_ALL_OBJECTIVES_COMPLETE,       // { string nextSector }
    EVENT_ON_OBJECTIVE_FAILED,
    EVENT_ON_ALL_OBJECTS_READY,
    EVENT_ON_DESTROY_BUILDING,
    EVENT_ON_DESTROY_FODDER,
    EVENT_ON_DESTROY_TURRET,
    EVENT_ON_MONSTER_SWAP,
    EVENT_ON_ABILITY_USE,
    EVENT_ON_WEAPON_GRAB,
    EVENT_ON_WEAPON_BREAK,
    EVENT_ON_WEAPON_THROW,
    EVENT_ON_RESOURCE_UPDATE,
    EVENT_ON_SUBMERGE,
    EVENT_ON_EMERGE,
    EVENT_ON_CHAIN_FINISH,
    EVENT_ON_STUN,                          // { float duration }
    EVENT_ON_KNOCKBACK,						// { Vector3 direction, float speed, float duration, float height }
    EVENT_ON_JUMP,							// { Vector3 destination, float speed, float height }
    EVENT_ON_DEATH_COMPLETE,
    EVENT_ON_MONSTER_CHANGE_LAYER,			// { LayerMask mask }
    EVENT_ON_LOSABLE_RESOURCE_UPDATE,       // { float }
    EVENT_ON_CONFUSE,                       // { float }
    EVENT_ON_REVIVE,                        // { int, bool }
    EVENT_ON_TRANSFORMS_LOADED,
    EVENT_ON_HIT_SPECIAL,
    EVENT_ON_PREVIEW_MODE_DONE,
    EVENT_ON_SELECTED_MONSTERS_READY,
    EVENT_ON_CONSUME,
    EVENT_ON_CREATE_OBJECT,
    EVENT_ON_COLLISION,                     // { Actor, bool }
    EVENT_ON_ADD_INVULNERABLE,				// { bool bypassAttachedMinion }
    EVENT_ON_REMOVE_INVULNERABLE,			// { float timeDelay }
    EVENT_ON_SPIN_START,
    EVENT_ON_SPIN_END,
    EVENT_ON_DISABLE_TELEPORTER,
    EVENT_ON_ENABLE_TELEPORTER,
    EVENT_ON_UNIT_SPAWN,                    // { Unit unit }
    EVENT_HANDLE_PINCH,
    EVENT_HANDLE_PINCH_END,
    EVENT_ON_ELEMENT_ACTIVATE,				// { data.count }
    EVENT_ON_ELEMENT_DEACTIVATE,
    EVENT_ON_ELEMENT_REFRESH,
    EVENT_ON_INVOKED_ABILITY_BUTTON_PRESS,	// { int }
    EVENT_ON_MONSTERS_SELECTED,
    EVENT_ON_PREVIEW_MODE_START,
    EVENT_ON_START_WAVE,					// { int wave }
    EVENT_ON_MONSTER_TELEPORTER_READY,
    EVENT_ON_MONSTER_MEDAL_FAILED,
    EVENT_ON_SHOP_CLOSED,
    EVENT_ON_HEALING_CHARGE_UPDATE,
    EVENT_ADD_IMMUNE_TO_KNOCKBACK,
    EVENT_REMOVE_IMMUNE_TO_KNOCKBACK,
    EVENT_ON_MIND_CONTROL,
    EVENT_ON_KNOCKBACK_COMPLETE,
    EVENT_HANDLE_TOUCH_UP,
    EVENT_ON_SPIN_START_TWO,
    EVENT_ON_SPIN_END_TWO,
    EVENT_ON_ROLL_START,
    EVENT_ON_ROLL_END,
    EVENT_ON_ROLL_START_TWO,
    EVENT_ON_ROLL_END_TWO,
    EVENT_ON_SUBMERGE_TWO,
    EVENT_ON_EMERGE_TWO,
    EVENT_ON_CHARGE_START,
    EVENT_ON_CHARGE_END,
    EVENT_ON_STUN_CLEAR,
    EVENT_ON_DEATH_SWAP,
    EVENT_ON_SCENE_CHANGE,
    EVENT_ON_ANDROID_BACK_BUTTON,
    EVENT_ON_LEVEL_END,
    EVENT_ON_ALL_MONSTERS_DEAD,
    EVENT_ON_REVIVE_PURCHASED,
    EVENT_ON_PLAYER_DATA_LOADED
}
