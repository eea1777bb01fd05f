/*
 * Toggles a door-like object between open and closed by setting an animator boolean, enabling or
 * disabling its child colliders, unblocking or blocking the tiles under its footprint, and playing
 * sounds. A static registry keyed by instance id holds enabled instances, so OpenAll and CloseAll
 * can act on all of them at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpenCloseDoorBehavior : MonoBehaviour
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sClosedStateBoolean = "Off";

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_turnOnSound = new SpecificSoundGroup();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_turnOffSound = new SpecificSoundGroup();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_loopingOnSound = new SpecificSoundGroup();

    /// <summary>
    /// Awake's Add throws if the id is already present; OnEnable uses the indexer, so re-enabling
    /// after OnDisable removed the entry registers the instance again without error.
    /// </summary>
    private static readonly Dictionary<int, OpenCloseDoorBehavior> sm_registry = new Dictionary<int, OpenCloseDoorBehavior>();

    private void Awake()
    {
        sm_registry.Add(GetInstanceID(), this);
    }

    private void OnEnable()
    {
        sm_registry[GetInstanceID()] = this;
    }

    private void OnDisable()
    {
        sm_registry.Remove(GetInstanceID());
    }

    public static void OpenAll()
    {
        if (sm_registry.Count > 0)
        {
            // Open and Close must not disable a door object here, since OnDisable would change the
            // registry during this loop and throw.
            foreach (OpenCloseDoorBehavior openCloseDoor in sm_registry.Values)
            {
                openCloseDoor.Open();
            }
        }
    }

    public static void CloseAll()
    {
        if (sm_registry.Count > 0)
        {
            foreach (OpenCloseDoorBehavior openCloseDoor in sm_registry.Values)
            {
                openCloseDoor.Close();
            }
        }
    }

    public void Open()
    {
        AnimationBehavior animationBehavior = gameObject.GetComponent<AnimationBehavior>();
        if (animationBehavior)
        {
            // Open sets the named boolean to true and Close sets it to false.
            animationBehavior.SetValue(m_sClosedStateBoolean, true);
        }

        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider collider in colliders)
        {
            collider.enabled = false;
        }

        TileOccupant tileOccupant = gameObject.GetComponent<TileOccupant>();
        if (tileOccupant && tileOccupant.OccupantInfo != null)
        {
            // Footprint tiles come from the template at the occupant's coordinate and orientation;
            // Close blocks the same set.
            List<GameTileInfo> footprints = tileOccupant.Template.GetFootprints(MonsterClient.Instance.TileMap.Template, tileOccupant.Coord, tileOccupant.Orientation);
            foreach (var footprint in footprints)
            {
                MonsterClient.Instance.TileMap.UnblockTile(footprint.Coord, true);
            }
        }

        // Open plays the turn-off sound and stops the loop, while Close plays the turn-on sound
        // and starts the loop.
        if (m_turnOffSound != null)
        {
            AudioManager.Instance().Play(gameObject, m_turnOffSound.m_soundGroup, m_turnOffSound.m_soundBank);
        }

        if (m_loopingOnSound != null)
        {
            AudioManager.Instance().Stop(gameObject, m_loopingOnSound.m_soundGroup);
        }
    }

    public void Close()
    {
        AnimationBehavior animationBehavior = gameObject.GetComponent<AnimationBehavior>();
        if (animationBehavior)
        {
            animationBehavior.SetValue(m_sClosedStateBoolean, false);
        }

        Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider collider in colliders)
        {
            collider.enabled = true;
        }

        TileOccupant tileOccupant = gameObject.GetComponent<TileOccupant>();
        if (tileOccupant && tileOccupant.OccupantInfo != null)
        {
            List<GameTileInfo> footprints = tileOccupant.Template.GetFootprints(MonsterClient.Instance.TileMap.Template, tileOccupant.Coord, tileOccupant.Orientation);
            foreach (var footprint in footprints)
            {
                MonsterClient.Instance.TileMap.BlockTile(footprint.Coord, false);
            }
        }

        if (m_turnOnSound != null)
        {
            AudioManager.Instance().Play(gameObject, m_turnOnSound.m_soundGroup, m_turnOnSound.m_soundBank);
        }

        if (m_loopingOnSound != null)
        {
            AudioManager.Instance().Play(gameObject, m_loopingOnSound.m_soundGroup, m_loopingOnSound.m_soundBank);
        }
    }

    private void PlayAnimation(string a_animation)
    {
        // Searches child objects too, unlike Open and Close, which query only this object.
        AnimationBehavior animationBehavior = gameObject.GetComponentInChildren<AnimationBehavior>();
        if (animationBehavior)
        {
            animationBehavior.Play(a_animation, 0.0f);
        }
    }
}
