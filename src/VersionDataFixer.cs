/*
 * Migrates saved player data when the stored data version rises. VersionDataFixer keeps a list of
 * VersionInfo entries, each tagged with a version number and holding a list of VersionCorrection
 * objects. Run sorts the entries by version and runs every entry above the last version, and each
 * entry runs its corrections in list order. Each correction edits PlayerDataManager collections
 * and then saves the data it touched. OnPostLoad must run after deserialization so each
 * corrections list knows its element type. EffectCatagory and EffectCatagoryEntry are a separate
 * saved lookup between category ids and names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Logger = Platform.Logging.Logger;

public class VersionDataFixer : MonoBehaviour 
{
    [System.Serializable]
    public class VersionInfo
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int m_version = 0;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public SerializedList m_versionCorrections = new SerializedList( typeof(VersionCorrection) );

        public void Run(PlayerDataManager a_playerData)
        {
            // Corrections run in list order, so a later correction sees the edits and saves made
            // by an earlier one.
            foreach( VersionCorrection correct in m_versionCorrections )
            {
                if( correct == null )
                {
                    Logger.LogError("VersionDataFixer", string.Format("Invalid VersionCorrect in version {0}", m_version));
                    continue;
                }
                correct.Run(a_playerData);
            }
        }
        /// <summary>
        /// Restores the corrections list's element type after loading, the same step the outer
        /// OnPostLoad performs for every entry.
        /// </summary>
        public void OnPostLoad()
        {
            m_versionCorrections.SetListType(typeof(VersionCorrection));
        }
    }

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<VersionInfo> m_versionInfo = new List<VersionInfo>();

    public void Run( PlayerDataManager a_playerData, int a_lastVersion, int a_targetVersion )
    {
        // Equal or older versions are rejected, so running again with an unchanged stored version
        // does nothing.
        if( a_lastVersion >= a_targetVersion )
        {
            Logger.LogWarning("VersionDataFixer", "VersionDataFixer should only be used when versions are changing");
            return;
        }
        if( a_playerData == null )
        {
            Logger.LogError("VersionDataFixer", "PlayerDataManager is invalid");
            return;
        }
        if( m_versionInfo == null )
        {
            Logger.LogError("VersionDataFixer", "VersionInfo list is invalid");
            return;
        }

        // Entries tagged with a_lastVersion or lower are skipped, and every later one runs because
        // currentVersion is raised to match it. Trace with a_lastVersion 2 and versions 1, 3, 5:
        // currentVersion starts at 3, entry 1 is skipped and entry 3 runs. currentVersion then
        // becomes 5, and entry 5 runs. a_targetVersion is only read by the guard above, so with a
        // target of 4 the version 5 entry still runs.
        int currentVersion = a_lastVersion + 1;
        // The sorted list is stored back into m_versionInfo, so the saved order changes too;
        // entries sharing a version each run, keeping their previous relative order.
        m_versionInfo = m_versionInfo.OrderBy(info => info.m_version).ToList();
        foreach( VersionInfo versionInfo in m_versionInfo )
        {
            if( versionInfo == null )
            {
                Logger.LogError("VersionDataFixer", "Invalid VersionInfo");
                continue;
            }
            if( currentVersion < versionInfo.m_version )
            {
                currentVersion = versionInfo.m_version;
            }
            if( currentVersion == versionInfo.m_version )
            {
                versionInfo.Run(a_playerData);
            }
        }
    }

    public void OnPostLoad()
    {
        if( m_versionInfo != null )
        {
            foreach( VersionInfo versionInfo in m_versionInfo )
            {
                if( versionInfo == null )
                {
                    continue;
                }
                versionInfo.m_versionCorrections.SetListType(typeof(VersionCorrection));
            }
        }
    }
}

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public abstract class VersionCorrection
{
    //This is ran during startup, so protect loading code from doing bad things.  
    public abstract void Run(PlayerDataManager a_playerData);
}

/// <summary>
/// For each scene-name mapping whose sector has already played its dialog, records the mapped
/// dialog id as seen and clears the sector's PlayedDialog flag, moving that record from sector data
/// to dialog data.
/// </summary>
public class RemapDialogData : VersionCorrection
{
    public class SceneNameToDialog
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public string m_sceneName;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int m_dialog;
    }

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<SceneNameToDialog> m_sceneDialogMapping = new List<SceneNameToDialog>();

    public override void Run(PlayerDataManager a_playerData)
    {
        Logger.LogStatus("RemapDialogData", "Running RemapDialogData logic");
        if( a_playerData.SectorDataMap == null )
        {
            Logger.LogError("RemapDialogData", "SectorDataMap is invalid");
            return;
        }
        if( m_sceneDialogMapping == null )
        {
            Logger.LogError("RemapDialogData", "m_sceneDialogMapping is invalid");
            return;
        }

        foreach( SceneNameToDialog data in m_sceneDialogMapping )
        {
            // Entries with no scene name or with dialog id 0 are ignored, so 0 cannot be used as a
            // real dialog id here.
            if( data == null || string.IsNullOrEmpty(data.m_sceneName) || data.m_dialog == 0 )
            {
                continue;
            }
            SectorDataInstance instance;
            if( a_playerData.SectorDataMap.TryGetValue( data.m_sceneName, out instance ) && instance != null && instance.PlayedDialog )
            {
                a_playerData.MarkDialogSeen(data.m_dialog);
                instance.PlayedDialog = false;
            }
        }

        // Both saves run even when no mapping matched.
        a_playerData.SaveAllSectorData();
        a_playerData.SaveAllDialogData();
    }
}

public class RemoveSectorData : VersionCorrection
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List< string > m_sectorsToRemove = new List<string>();

    //This is ran during startup, so protect loading code from doing bad things.  
    public override void Run(PlayerDataManager a_playerData)
    {
        Logger.LogStatus("RemoveSectorData", "Running RemoveSectorData logic");
        if( a_playerData.SectorDataMap == null )
        {
            Logger.LogError("RemoveSectorData", "SectorDataMap is invalid");
            return;
        }
        if( m_sectorsToRemove == null )
        {
            Logger.LogError("RemoveSectorData", "m_sectorsToRemove is invalid");
            return;
        }

        foreach( string sector in m_sectorsToRemove )
        {
            SectorDataInstance instance = a_playerData.GetSectorDataInstance(sector);
            if( instance != null )
            {
                // The timer is found through the instance, so it has to be removed before the
                // sector entry is dropped from the map.
                PersistentUseTimer timer = instance.GetGenerationTimer();
                if( timer != null )
                {
                    a_playerData.RemoveTimer(timer.TimerID);
                }
                a_playerData.SectorDataMap.Remove(sector);
            }
        }

        a_playerData.SaveAllSectorData();
        a_playerData.SaveTimers();
    }
}


public class RemovePaygateData : VersionCorrection
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<int> m_paygatesToRemove = new List<int>();

    public override void Run( PlayerDataManager a_playerData )
    {
        Logger.LogStatus("RemovePaygateData", "Running RemovePaygateData logic");
        if( a_playerData.PayGateInstances == null )
        {
            Logger.LogError("RemovePaygateData", "PayGateInstances is invalid");
            return;
        }
        if( m_paygatesToRemove == null )
        {
            Logger.LogError("RemovePaygateData", "m_paygatesToRemove is invalid");
            return;
        }

        foreach( int paygateID in m_paygatesToRemove )
        {
            PayGateDataInstance instance = a_playerData.GetPayGateDataInstance(paygateID);
            if( instance != null )
            {
                // A timer id of 0 is treated as meaning there is no auto-unlock timer.
                if( instance.AutoUnlockTimerID != 0 )
                {
                    a_playerData.RemoveTimer(instance.AutoUnlockTimerID);
                }
                a_playerData.PayGateInstances.Remove(instance);
            }
        }

        // The saves run after the loop even when no listed pay gate exists.
        a_playerData.SaveAllPayGateData();
        a_playerData.SaveTimers();
    }
}

public class RemoveTutorialData : VersionCorrection
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<int> m_tutorialsToRemove = new List<int>();

    public override void Run(PlayerDataManager a_playerData)
    {
        Logger.LogStatus("RemoveTutorialData", "Running RemoveTutorialData logic");
        if (m_tutorialsToRemove == null)
        {
            Logger.LogError("RemoveTutorialData", "m_tutorialsToRemove is invalid");
            return;
        }

        foreach (int tutorialID in m_tutorialsToRemove)
        {
            // Each id is passed straight to RemoveSeenTutorial; unlike the sector and pay gate
            // corrections, nothing first checks whether the player has that entry.
            a_playerData.RemoveSeenTutorial(tutorialID);
        }

        a_playerData.SaveAllTutorialData();
    }
}


public class RemoveDialogData : VersionCorrection
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<int> m_dialogsToRemove = new List<int>();

    //This is ran during startup, so protect loading code from doing bad things.  
    public override void Run(PlayerDataManager a_playerData)
    {
        Logger.LogStatus("RemoveDialogData", "Running RemoveDialogData logic");
        if( m_dialogsToRemove == null )
        {
            Logger.LogError("RemoveDialogData", "m_dialogsToRemove is invalid");
            return;
        }

        foreach( int dialogID in m_dialogsToRemove )
        {
            // As in the tutorial correction, every listed id is passed on, and dialog data is
            // saved once after the loop.
            a_playerData.RemoveSeenDialog(dialogID);
        }

        a_playerData.SaveAllDialogData();
    }
}

[PropertyFlags(PropertyFlags.PF_SAVE | PropertyFlags.PF_EDITOR_VIEW)]
public class EffectCatagory
{
    /// <summary>
    /// Lookups scan this list in order and return the first match, so a duplicate id or name
    /// resolves to the earlier entry.
    /// </summary>
    private List<EffectCatagoryEntry> m_catagories = new List<EffectCatagoryEntry>();
   
    //Pubilc Functions
    public string GetCatagoryName(int a_catagoryId)
    {
        foreach (EffectCatagoryEntry entry in m_catagories)
        {
            if (a_catagoryId == entry.GetCatagoryId())
            {
                return entry.GetCatagoryName();
            }
        }
        return string.Empty;
    }

    public int GetCatagoryId(string a_catagoryName)
    {
        foreach (EffectCatagoryEntry entry in m_catagories)
        {
            if (a_catagoryName == entry.GetCatagoryName())
            {
                return entry.GetCatagoryId();
            }
        }
        // 0 doubles as the not-found result, so an entry whose id is 0 cannot be told apart from a
        // missing name.
        return 0;
    }

    public List<EffectCatagoryEntry> GetCatagories()
    {
        // Returns the live list, not a copy, so callers that add or remove entries change what the
        // lookups see.
        return m_catagories;
    }
}

[PropertyFlags(PropertyFlags.PF_SAVE | PropertyFlags.PF_EDITOR_VIEW)]
public class EffectCatagoryEntry
{
    private int m_iCatagoryId;
    private string m_sCatagoryName = string.Empty;

    //Pubilc Functions
    public string GetCatagoryName() { return m_sCatagoryName; }
    public int GetCatagoryId() { return m_iCatagoryId; }
}
