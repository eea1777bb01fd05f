/*
 * Shows one piece of equipment in the world at its current rank. On being added it looks up the
 * player's saved data for its template, spawns that rank's model and an optional servo, and
 * reapplies the upgrade rewards of ranks 1 through the current rank. Later rank-ups arrive through
 * the data instance's upgrade event, which applies only the new rank's rewards, while ShowUpgrade
 * swaps in the new model with its effect. m_model and m_equipmentSound are replaced together on
 * each spawn, so StartSound and StopSound always act on the current model's sound.
 */
using UnityEngine;
using Platform;

public class EquipmentBehavior : BehaviorInstance
{
    /// <summary>
    /// Per-player rank and unlock state, set in OnAddToWorld; it also raises the upgrade event this
    /// behavior subscribes to.
    /// </summary>
    protected EquipmentDataInstance m_instance = null;
    protected EquipmentBehaviorTemplate m_template = null;

    protected GameObject m_model = null;
    protected GameObject m_servo = null;
    protected PlaySoundBehavior m_equipmentSound = null;

    public EquipmentBehaviorTemplate Template { get { return m_template; } }
    public string EquipmentName { get { return m_template.m_equipmentName; } }
    public string Description { get { return m_template.m_description.Text; } }
    public GameObject Servo { get { return m_servo; } }

    public override void OnAddToWorld()
    {
        base.OnAddToWorld();

        // The template must be an EquipmentBehaviorTemplate, because the lines below use
        // m_template without a null check.
        m_template = m_pTemplate as EquipmentBehaviorTemplate;

        m_instance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_template);

        // Spawning without the effect means loading plays no rank-up effect and leaves the
        // unseen-upgrade flag untouched.
        SpawnModel(false);
        if (m_template.m_servoPrefab != null)
        {
            Transform parentTrans = null;
            if (m_template.m_servoTransform)
            {
                // The parent is found among this object's direct children by the template
                // transform's name, not by the reference itself; if no child matches, Find returns
                // null.
                parentTrans = gameObject.transform.Find(m_template.m_servoTransform.name);
            }
            m_servo = MonsterClient.Instance.PoolManager.RequestObject(m_template.m_servoPrefab, parentTrans);
            m_servo.transform.localPosition = Vector3.zero;

            CoreObject obj = m_servo.GetComponent<CoreObject>();
            obj.OnAddToWorld();

            // A locked item shows its servo shut down, with the shutdown pose, a shifted texture
            // offset and the deactivated shader.
            if (!m_instance.Unlocked)
            {
                AnimationBehavior ab = m_servo.GetComponent<AnimationBehavior>();
                if (ab)
                {
                    ab.SetValue("Shutdown", true);
                    ab.Play("ShutdownPose", 1f);
                }

                SkinnedMeshRenderer smr = m_servo.GetComponentInChildren<SkinnedMeshRenderer>();
                if (smr)
                {
                    smr.material.SetTextureOffset("_MainTex", new Vector2(0.25f, 0f));
                    smr.material.shader = MonsterClient.Instance.CaveMan.m_deactivatedServoShader;
                }
            }
        }

        // Reapplies rewards for ranks 1 through CurrentRank, then subscribes so that later
        // upgrades add only their own rank's rewards.
        m_template.ApplyEquipmentUpgrades(gameObject, m_instance.CurrentRank);
        m_instance.OnEquipmentUpgradeComplete += OnUpgradeComplete;
    }

    private void OnDestroy()
    {
        // m_instance is still null if OnAddToWorld never ran.
        if (m_instance != null)
        {
            m_instance.OnEquipmentUpgradeComplete -= OnUpgradeComplete;
        }
    }

    public void OnUpgradeComplete()
    {
        // Only the new current rank is applied here; lower ranks were already applied in
        // OnAddToWorld or by earlier events.
        EquipmentRankData data = m_instance.GetCurrentRankData();

        if (data != null
            && data.m_equipmentUpgrade != null)
        {
            foreach (EquipmentModifier i in data.m_equipmentUpgrade.m_rewardList)
            {
                i.ApplyUpgrade(gameObject);
            }
        }
    }

    public void ShowUpgrade()
    {
        SpawnModel(true);
    }

    private void SpawnModel(bool a_playEffect)
    {
        GameObject prefabToSpawn = m_instance.GetCurrentRankData().m_rankPrefab;

        // If the new rank has no prefab, the old model is kept rather than destroyed.
        if (m_model != null
            && prefabToSpawn != null)
        {
            // been upgraded at least once, need to kill old model
            GameObject.Destroy(m_model);
        }

        if (prefabToSpawn != null)
        {
            m_model = MonsterClient.Instance.PoolManager.RequestObject(prefabToSpawn, transform);

            if (m_model != null)
            {
                m_model.transform.localPosition = Vector3.zero;

                CoreObject obj = m_model.GetComponent<CoreObject>();
                obj.OnAddToWorld();
            }
        }

        // This is also true when a prefab exists but the pool returned nothing.
        if (m_model == null)
        {
            Platform.Logging.Logger.LogError("EquipmentBehavior", "SpawnModel - Unable to spawn model for [" + gameObject + "] prefabToSpawn = " + prefabToSpawn);
        }

        // At rank 1 the model is switched on when unlocked or when the effect plays; the effect
        // path passes 0 to Play, while a plain spawn passes 1.
        if (m_model
            && m_instance.CurrentRank == 1)
        {
            if (m_instance.Unlocked || a_playEffect == true)
            {
                AnimationBehavior ab = m_model.GetComponent<AnimationBehavior>();
                if (ab)
                {
                    ab.SetValue("On", true);
                    ab.Play("On", a_playEffect ? 0f : 1f);
                }
            }
        }

        if (a_playEffect == true)
        {
            // No particle effect is spawned at rank 1.
            if (m_template.m_upgradeEffect != null
                && m_instance.CurrentRank != 1)
            {
                GameObject go = BaseClient.Instance.PoolManager.RequestObject(m_template.m_upgradeEffect);
                go.transform.position = transform.position;
                PoolManager.RestartParticleSystems(go);

                // make it return after the effect lifetime, since this effect might not die on its own
                new PoolManager.TimedReturnObject(go, m_template.m_upgradeEffectLifetime);
            }

            // Marks the upgrade as seen and saves all equipment data, so every ShowUpgrade call
            // triggers a save.
            m_instance.HasUnseenUpgradeCaveEffect = false;
            MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
        }

        // The sound starts disabled, and callers turn it on with StartSound.
        m_equipmentSound = m_model ? m_model.GetComponent<PlaySoundBehavior>() : null;
        if (m_equipmentSound)
        {
            m_equipmentSound.enabled = false;
        }
    }

    public void StartSound()
    {
        if (m_equipmentSound)
        {
            m_equipmentSound.enabled = true;
        }
    }

    public void StopSound()
    {
        if (m_equipmentSound)
        {
            m_equipmentSound.enabled = false;
        }
    }


}
