using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TurretInfo
{
    // Index of the ROOT transform to rotate the turret around
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_turretTransformID;

    // Minimum allow angle from monster in which we turn the turret, 0 = straight ahead, + = to the right, - = to the left
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_minYaw;

    // Maximum allow angle from monster in which we turn the turret
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_maxYaw;

    // Speed this turret turns toward its target
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_rotationSpeed;

    // Name of layer to turn ON/OFF when we begin firing
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_layerName;

    // This is how close, in degress, we have to get to the target before we change our Firing state
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_angleOfValidAttack = 5.0f;

    // Whether to actually rotate the turret, used for when user rotation is enabled, but you still want predetermined shooting or targeting
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_rotate = true;

    // Whether to actually change the layer weight, used for behaviors that involve shooting or other animations that you want to independantly track
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_setLayerWeight = true;

    // Target priorities
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<string> m_targetTagPriorityList = new List<string>();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public AbilityInfo m_abilityInfo = new AbilityInfo();
}

public class TurretLogic
{
    public DataCacheBehavior ParentDCB { get; private set; }
    public TurretInfo MyTurretInfo { get; private set; }
    public Transform MyTransform { get; private set; }
    public Transform ParentTransform { get; private set; }
    public GameObject Target { get; private set; }
    public Transform TargetTransform { get; private set; }
    public DataCacheBehavior TargetDCB { get; private set; }

    public bool Firing { get; private set; }
    public Animator ParentAnimator { get; private set; }
    public int LayerIndex { get; private set; }

    public AbilityInstance AbilityInstance { get; private set; }
    Quaternion OriginalRotation { get; set; }

    public bool AddMonsterToAvailableTargets { get; private set; }

    public void Update()
    {
        // While a game manager exists and no game is in progress, the ability is shut off and
        // targeting and rotation are skipped.
        if(BaseClient.HasInstance && MonsterClient.Instance.GameManager != null && !MonsterClient.Instance.GameManager.IsGameInProgress()) {
            if(AbilityInstance != null && AbilityInstance.Active) {
                AbilityInstance.Deactivate(false);
            }

            return;
        }

        // If we don't have a target, or our target is not valid, or our target is not in our firing arc, we will need to find a new target
        bool bGetNewTarget = !(TargetTransform != null
                            && TargetDCB != null
                            && ! AcquireTargetBehavior.TargetIsUnTargetable(Target, false)
                            && ! AILogicBehavior.IsKnockedBack(TargetDCB.AgentBehavior)
                            && ParentDCB.AcquireTargetBehavior.TargetIsEnemy(Target)
                            && AbilityInstance != null
                            && ParentDCB.AcquireTargetBehavior.TargetInRange(Target, TargetTransform.position, null, AbilityInstance.Range)
                            && IsInFiringArc(Target));

        // If need a new target, iterate through our potential targets to find one
        // Always looking for the closest one, will cache distance for next called
        if(bGetNewTarget) {
            GameObject theOne = null;
            // Starts at zero, so only the theOne == null check lets the first valid object in;
            // lastPriority of -1 never exceeds a real priority on its own.
            float lastDistanceSqr = 0.0f;
            // If we already have an ability instance, let's check to see if we have a higher priority target before requiring LOS
            int lastPriority = -1;

            List<GameObject> objectsInRange = ParentDCB.AgentBehavior.GetObjectsInRange();

            // Also add the monster to the available targets if our priority list includes them
            if(AddMonsterToAvailableTargets && objectsInRange != null &&
               MonsterClient.Instance.CurrentMonster != null &&
               !objectsInRange.Contains(MonsterClient.Instance.CurrentMonster.gameObject)) {
                // Adds into the list returned by GetObjectsInRange, so that list itself grows by
                // the monster object.
                objectsInRange.Add(MonsterClient.Instance.CurrentMonster.gameObject);
            }

            if(objectsInRange != null && objectsInRange.Count > 0) {
                // Iterate through our possible targets
                foreach(GameObject obj in objectsInRange) {
                    int objPriority;
                    // Check if our object is valid & in our firing arc
                    if(! IsValidTarget(obj, out objPriority) || ! IsInFiringArc(obj)) {
                        continue;
                    }

                    // If we have an ability, check to see if we need LOS
                    if(AbilityInstance != null && AbilityInstance.Template.RequiresLOS && ! MonsterClientUtility.HasLineOfSight(ParentDCB.gameObject, obj,
                                                         3f,
                                                         Constants.ACTOR_MASK | Constants.COLLIDER_MASK | Constants.OBSTACLE_MASK,
                                                         new string[] {Constants.TAG_BUILDING},
                                                         new int[] {Constants.OBSTACLE_LAYER})) {
                        continue;
                    }

                    // If this is a closer target that also has higher priority, save it for now
                    Vector3 offsetFromMonster = obj.transform.position - MyTransform.position;
                    float distanceSqr = offsetFromMonster.sqrMagnitude;
                    // Lower index means higher priority; a better-priority target replaces the
                    // saved one at any distance, and among equal priorities the closer one wins.
                    if(theOne == null || objPriority < lastPriority || (objPriority == lastPriority && distanceSqr < lastDistanceSqr)) {
                        theOne = obj;
                        lastDistanceSqr = distanceSqr;
                        lastPriority = objPriority;
                    }
                }
            }

            // Finally set our new target based on the closest one found
            SetTarget(theOne);
        }

        // Now that we know who our target is, let's see if we should be Firing, and turn appropriately
        bool bNewFiringState = false;
        if (TargetTransform != null) {
            // Let's face the target first
            Vector3 targetVec = (TargetTransform.position - MyTransform.position);
            Vector3 myForwardVec = MyTransform.forward;

            // Yaw is measured on the horizontal plane only, so target height does not affect
            // turning or firing.
            targetVec.y = 0.0f;
            myForwardVec.y = 0.0f;

            targetVec.Normalize();
            myForwardVec.Normalize();

            // Calculate difference between target -> monster & monster forward vectors, this is how much we need to turn to face the target
            float dot = Mathf.Clamp(Vector3.Dot(myForwardVec, targetVec), -1f, 1f);
            // Dot is clamped because rounding after Normalize can push it past 1, and Acos then
            // returns NaN.
            float targetAngle = Mathf.Acos(dot)*Mathf.Rad2Deg;

            // Cross the difference between the forward vector and the target vector, this will tell which way to turn
            Vector3 cross = Vector3.Cross(myForwardVec, targetVec);

            float angleTurn = Time.deltaTime * MyTurretInfo.m_rotationSpeed;
            if(angleTurn > targetAngle) {
                angleTurn = targetAngle;
            }

            // If our cross and our up are facing different ways, we need to reverse our angle since we calculated this in world space, the monster may be flipped
            if(Vector3.Dot(cross, Vector3.up) < 0) {
                targetAngle *= -1;
                angleTurn *= -1;
            }

            //If we're within our firing angle, we need to draw the weapon
            Vector3 tempRot = MyTransform.eulerAngles;
            // eulerAngles.y comes back in 0..360, while the yaw limits and the firing-arc test use
            // -180..180, hence the wrap below before clamping.
            float prevYaw = MyTransform.eulerAngles.y; // prevYaw = current yaw, newYaw = target yaw
            float newYaw = prevYaw + targetAngle; // Set up the new yaw which is the angle we need to turn to get to our target
            // prevYaw moves by at most rotationSpeed * deltaTime, while newYaw is the full
            // heading; firing waits until the clamped yaw is within m_angleOfValidAttack of
            // newYaw, e.g. 3 degrees off with the default 5 fires.
            prevYaw += angleTurn;                       // Increment our current angle toward our new target

            // rectify overflow of prevYaw
            while (prevYaw > 180f)
                prevYaw -= 360f;
            while (prevYaw < -180f)
                prevYaw += 360f;

            // Clamp the horizontal rotation
            prevYaw = Mathf.Clamp(prevYaw, MyTurretInfo.m_minYaw, MyTurretInfo.m_maxYaw);

            // Check to see if we're still facing our target, or if there is a line of sight issue
            bNewFiringState = (Mathf.Abs(Mathf.DeltaAngle(prevYaw, newYaw)) <= MyTurretInfo.m_angleOfValidAttack // Make sure our turret is facing the monster/enemy
                               && AbilityInstance != null
                               && !AbilityInstance.IsOnCooldown() // #31723 - Turrets can stop firing if they are on a cool down
                               && ParentDCB.AcquireTargetBehavior.TargetInRange(Target, TargetTransform.position, null, AbilityInstance.Range)
                               && (!AbilityInstance.Template.RequiresLOS ||
                                   MonsterClientUtility.HasLineOfSight(ParentDCB.gameObject, Target, 3f, 
                                                    Constants.ACTOR_MASK | Constants.COLLIDER_MASK | Constants.OBSTACLE_MASK, 
                                                    new string[] {Constants.TAG_BUILDING}, 
                                                    new int[] {Constants.OBSTACLE_LAYER}))
                               );

            // Apply our new rotation
            if (MyTurretInfo.m_rotate)
                MyTransform.eulerAngles = new Vector3(tempRot.x, prevYaw, tempRot.z);
        }

        // We don't want to constantly change the firing state...only on change
        if(Firing != bNewFiringState) {
            if(Firing) {
                StopFiring();
            }
            else {
                StartFiring();
            }
        }

        // Tick our AbilityInstance
        if(AbilityInstance != null) {
            AbilityInstance.Tick();
        }
    }

    public bool Initialize(DataCacheBehavior a_parentDataCache, TurretInfo a_info)
    {
        MyTurretInfo = a_info;
        LayerIndex = -1;

        if(MyTurretInfo == null)
            return false;

        if(! a_parentDataCache)
            return false;

        // Setup our pointers
        ParentTransform = a_parentDataCache.Transform;
        ParentDCB = a_parentDataCache;
        if(! ParentDCB)
            return false;

        // Check for a ROOT transform first
        MyTransform = ParentDCB.GetTransform(a_info.m_turretTransformID);
        if(MyTransform == null) {
            if (!string.IsNullOrEmpty(a_info.m_turretTransformID))
                Utility.LogError("TurretLogic: Can't Find Transform With Name : " + a_info.m_turretTransformID);
        }

        // If we're still not referencing a rotation root, set this to the position root
        if(MyTransform == null) {
            MyTransform = ParentDCB.Transform;
        }

        // Cache our original rotation
        OriginalRotation = MyTransform.rotation;

        // Setup our firing animation
        ParentAnimator = ParentDCB.gameObject.GetComponent<Animator>();
        if(ParentAnimator == null) {
            return false;
        }

        for(int index = 0; index < ParentAnimator.layerCount; index++) {
            if(ParentAnimator.GetLayerName(index) == a_info.m_layerName) {
                LayerIndex = index;
                break;
            }
        }

        // An empty layer name is allowed and leaves LayerIndex at -1, so layer weights are never
        // touched.
        if(LayerIndex == -1 && !string.IsNullOrEmpty(MyTurretInfo.m_layerName))
        {
            Utility.LogError("TurretLogic: Can't Find Animation Layer With Name : " + MyTurretInfo.m_layerName);
            return false;
        }

        // Setup our ability and OnAction delegate
        if(a_info.m_abilityInfo == null) {
            Utility.LogErrorFormat("TurretLogic: Coudln't find AbilityInfo for Monster");
            return false;
        }

        if(a_info.m_abilityInfo.m_abilityObject == null) {
            Utility.LogErrorFormat("TurretLogic: Coudln't find Game Object for Monster");
            return false;
        }

        AbilityTemplate template = a_info.m_abilityInfo.m_abilityObject.GetComponent<AbilityTemplate>();
        if(!template) {
            Utility.LogErrorFormat("TurretLogic: Ability Template was null for Monster");
            return false;
        }

        // Check for different ability types
        AbilityInstance = null;
        // Exact type comparison, so a subclass of these templates gets no AbilityInstance.
        if(template.GetType() == typeof(AbilityTemplate)) {
            AbilityInstance = new AbilityInstance(template, ParentDCB.gameObject, ParentDCB.AbilityBehavior, a_info.m_abilityInfo.m_extendedAbilityLogic);
        }
        else if(template.GetType() == typeof(DelayedAbilityTemplate)) {
            AbilityInstance = new DelayedAbilityInstance(template, ParentDCB.gameObject, ParentDCB.AbilityBehavior, a_info.m_abilityInfo.m_extendedAbilityLogic);
        }
        else if(template.GetType() == typeof(MultiStateAbilityTemplate)) {
            AbilityInstance = new MultiStateAbilityInstance(template, ParentDCB.gameObject, ParentDCB.AbilityBehavior, a_info.m_abilityInfo.m_extendedAbilityLogic);
        }

        if(AbilityInstance != null) {
            AbilityInstance.AbilityCategory = a_info.m_abilityInfo.m_category;
            AbilityInstance.CompleteDelegate = AbilityComplete;
            AbilityInstance.Initialize();
        }

        // The monster is not in the AOI list, so it is added to the candidates by hand in Update
        // and kept as target in OnExitAOI.
        AddMonsterToAvailableTargets = MyTurretInfo.m_targetTagPriorityList.Contains(Constants.TAG_MONSTER);

        return true;
    }

    public void SetTarget(GameObject a_target)
    {
        // Reassigning the same target does nothing, so a firing turret is not interrupted.
        if(a_target == Target)
            return;

        Target = a_target;
        if(Target != null) {
            TargetTransform = a_target.transform;
            TargetDCB = a_target.GetComponent<DataCacheBehavior>();
        }
        else {
            TargetTransform = null;
            TargetDCB = null;

            // We can't be firing if we have no target
            if(Firing) {
                StopFiring();
            }
        }
    }

    public void OnEnterAOI(GameObject a_object)
    {
        int priority;
        if(IsValidTarget(a_object, out priority) && IsInFiringArc(a_object)) {
            // Lower index wins here, as in Update; an equal priority
            // does not replace the current target.
            if(Target == null || priority < GetPriority(Target)) {
                SetTarget(a_object);
            }
        }
    }

    public void OnExitAOI(GameObject a_object)
    {
        if(Target == a_object) {
            // We want to have the monster as a target even if it's out of the AOI
            if(! AddMonsterToAvailableTargets || ! a_object.CompareTag(Constants.TAG_MONSTER)){
                SetTarget(null);
            }
        }
    }

    protected void StopFiring()
    {
        if(MyTurretInfo.m_setLayerWeight && LayerIndex >= 0) {
            ParentAnimator.SetLayerWeight(LayerIndex, 0.0f);
        }

        // Turrets must cancel their Ability cool downs when the stop firing,
        // This will allow certain turret abilities and animations to linger a bit
        // Without a enforced cool down
        if(AbilityInstance != null)
            AbilityInstance.StartCoolDown(0f);   

        Firing = false;
    }

    protected void StartFiring()
    {
        if(MyTurretInfo.m_setLayerWeight && LayerIndex >= 0) {
            ParentAnimator.SetLayerWeight(LayerIndex, 1.0f);
        }

        if(AbilityInstance != null && Target != null) {
            List<GameObject> targetObjects = new List<GameObject>();
            targetObjects.Add(Target);
            AbilityInstance.StartAction(AbilityInstance.AbilityAction, targetObjects, null);
        }

        Firing = true;
    }

    protected bool IsInFiringArc(GameObject a_object)
    {
        if(a_object == null || MyTurretInfo == null) {
            return false;
        }

        // This is a optimized catch for 360 degree turrets
        float arc = (MyTurretInfo.m_maxYaw - MyTurretInfo.m_minYaw);
        // A span of 360 or more covers every direction, so the position test is skipped.
        if(arc >= 360.0f) {
            return true;
        }

        Vector3 toObject = a_object.transform.position - MyTransform.position;
        // Atan2(x, z) is the world-space yaw of the object, 0 along +Z, positive toward +X, in
        // -180..180; it is compared with the limits directly, not relative to the monster's own
        // facing.
        float objectYaw = Mathf.Atan2(toObject.x, toObject.z) * Mathf.Rad2Deg;

        return (objectYaw >= MyTurretInfo.m_minYaw && objectYaw <= MyTurretInfo.m_maxYaw);
    }

    protected bool IsValidTarget(GameObject a_object, out int a_priority)
    {
        a_priority = GetPriority(a_object);
        // A negative priority means no tag in the list matched, so untagged objects are never
        // targets; an empty or null list rejects everything.
        return(a_priority >= 0 										&&
               AcquireTargetBehavior.IsEnemy(ParentDCB.TeamBehavior, a_object)     &&
               a_object.activeInHierarchy							&& 
               ! AcquireTargetBehavior.TargetIsUnTargetable(a_object, false) &&
               ! AcquireTargetBehavior.TargetIsKnockedBack(a_object));
    }

    protected int GetPriority(GameObject a_object)
    {
        int priority = -1;
        // Returns the index of the first matching tag, so a tag listed twice keeps its earlier
        // position.
        if(a_object != null && MyTurretInfo.m_targetTagPriorityList != null && MyTurretInfo.m_targetTagPriorityList.Count > 0) {
            int index = 0;
            foreach(string tag in MyTurretInfo.m_targetTagPriorityList) {
                if(a_object.CompareTag(tag)) {
                    priority = index;
                    break;
                }

                ++index;
            }
        }

        return priority;
    }

    protected void AbilityComplete(AbilityInstance a_abilityInstance, GameActionContext a_context)
    {
        // When the ability completes, check to see if we need to stop firing
        if(Firing) {
            StopFiring();
        }
    }
}
