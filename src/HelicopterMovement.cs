/*
 * Extends target following with occasional dashes. While not dashing, Update faces the target and
 * calls the base MoveWithinDesiredRanged. When that returns false and a random wait has passed
 * since the last dash, DoMovementShift picks a random ShiftMovementData entry and sends the actor
 * a random distance along one of eight facing-relative directions. During a dash, UpdateShift runs
 * a four-state cycle that ramps two animator values to their 'on' targets and back while raising
 * and lowering ActorData.BaseSpeedValue. ShiftDone, the arrival callback given to MoveTo_V3,
 * restores animation and speed and starts a new wait.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HelicopterMovement : FollowTargetMovement
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_randomTimeMinInc = 3;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_randomTimeMaxInc = 10;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_lookAtTargetDuringShift = true;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ShiftMovementData> m_shiftMovement = new List<ShiftMovementData>();
    
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public class AnimatorDataValue
    {
        public string               m_animName;
        public float                m_animValueOn;
        public float                m_animValueUndo;
    }

    public enum ShiftDirection
    {
        Forward,
        Back,
        Left,
        Right,
        ForwardRight,
        ForwardLeft,
        BackRight,
        BackLeft
    }

    /// <summary>
    /// A dash moves through TurningOnAnimation, AnimationOn and TurningOffAnimation, then sits in
    /// Idle until ShiftDone; DoMovementShift enters TurningOnAnimation.
    /// </summary>
    public enum ShiftAnimationState
    {
        Idle,
        TurningOnAnimation,
        AnimationOn,
        TurningOffAnimation
    }

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public class ShiftMovementData
    {
        public ShiftDirection       m_shiftDirection;
        public float                m_shiftMoveDistanceMin = 10.0f;
        public float                m_shiftMoveDistanceMax = 20.0f;

        public AnimatorDataValue    m_animMoveX = new AnimatorDataValue();
        public AnimatorDataValue    m_animMoveY = new AnimatorDataValue();
        /// <summary>
        /// Step applied to each animator value per Update; for example, 0.025 takes about four
        /// calls to go from 0 to 0.1.
        /// </summary>
        public float                m_animValueAdjustPerFrame = 0.025f;

        /// <summary>
        /// Distance left to the move's end position at which the animation starts winding back
        /// down.
        /// </summary>
        public float                m_distanceBeforeEndingAnim = 30.0f;
        public float                m_startSpeed = 200.0f;
        public float                m_maxSpeed = 1000.0f;
        /// <summary>
        /// Speed ramps per Update between m_startSpeed and m_maxSpeed; for example, from 200 at +20
        /// per call it reaches 1000 after 40 calls.
        /// </summary>
        public float                m_speedUpPerFrame = 20.0f;
        public float                m_speedDownPerFrame = 15.0f;
    }

    /// <summary>
    /// float.MinValue makes the first elapsed-time check pass at once, so the first dash need not
    /// wait.
    /// </summary>
    protected float                 m_lastShiftTimeComplete = float.MinValue;
    protected bool                  m_isShifting = false;
    /// <summary>
    /// Non-null exactly while m_isShifting is true, because DoMovementShift sets both and ShiftDone
    /// clears both; UpdateShift relies on this.
    /// </summary>
    protected ShiftMovementData     m_currentShiftData;
    protected int                   m_currentRandomWaitTime;

    protected ShiftAnimationState   m_shiftAnimState = ShiftAnimationState.Idle;
    protected float                 m_currentMoveXVal;
    protected float                 m_currentMoveYVal;

    /// <summary>
    /// Resting speed, captured at Initialize and written back to ActorData by ShiftDone once a dash
    /// ends.
    /// </summary>
    protected float                 m_defaultSpeed;

    public HelicopterMovement() {}

    public override AIMovementLogic Clone()
    {
        HelicopterMovement copy = new HelicopterMovement();

        copy.Initialize(MyDataCacheBehavior);
        copy.m_desiredMaximumDistance = this.m_desiredMaximumDistance;
        copy.m_desiredMinimumDistance = this.m_desiredMinimumDistance;
        copy.LastMoveTo = this.LastMoveTo;
        copy.DesiredMinimumDistanceSquared = this.DesiredMinimumDistanceSquared;
        copy.DesiredMaximumDistanceSquared = this.DesiredMaximumDistanceSquared;

        copy.m_randomTimeMinInc = this.m_randomTimeMinInc;
        copy.m_randomTimeMaxInc = this.m_randomTimeMaxInc;
        copy.m_lookAtTargetDuringShift = this.m_lookAtTargetDuringShift;
        // The list and the current entry are shared references, not copies, so edits to entries
        // affect both instances.
        copy.m_shiftMovement = this.m_shiftMovement;

        copy.m_isShifting = this.m_isShifting;
        copy.m_currentShiftData = this.m_currentShiftData;
        copy.m_lastShiftTimeComplete = this.m_lastShiftTimeComplete;
        copy.m_currentRandomWaitTime = this.m_currentRandomWaitTime;

        copy.m_shiftAnimState = this.m_shiftAnimState;
        copy.m_currentMoveXVal = this.m_currentMoveXVal;
        copy.m_currentMoveYVal = this.m_currentMoveYVal;
        // Copied after Initialize, which re-read BaseSpeedValue; this keeps the original resting
        // speed if the clone is made mid-dash, while ActorData holds the dash speed.
        copy.m_defaultSpeed = this.m_defaultSpeed;


        return copy;
    }

    public override bool Initialize(DataCacheBehavior a_myDCB)
    {
        if(!base.Initialize(a_myDCB))
        {
            return false;
        }

        m_defaultSpeed = a_myDCB.ActorData.BaseSpeedValue;

        if(m_randomTimeMinInc > m_randomTimeMaxInc)
        {
            Platform.Logging.Logger.LogWarning("AIMovementLogic", string.Format("[HelicopterMovement] - RandomTimeMin [{0}] is greater than RandomTimeMax [{1}] - Object - {2}", m_randomTimeMinInc, m_randomTimeMaxInc, a_myDCB.gameObject.name));

            int temp = m_randomTimeMinInc;
            m_randomTimeMinInc = m_randomTimeMaxInc;
            m_randomTimeMaxInc = temp;
        }

        CalculateRandomWaitTime();

        return true;
    }

    public override void Update(Transform a_targetTransform)
    {
        if (a_targetTransform != null)
        {
            if (m_isShifting)
            {
                if (m_lookAtTargetDuringShift)
                    MyDataCacheBehavior.MoveBehavior.LookAt(a_targetTransform.position);

                UpdateShift();
            }
            else
            {
                MyDataCacheBehavior.MoveBehavior.LookAt(a_targetTransform.position);

                if ( !MoveWithinDesiredRanged(a_targetTransform) )
                {
                    // A dash starts only when MoveWithinDesiredRanged returns false and the random
                    // wait has passed since the last dash ended.
                    if(Time.time - m_lastShiftTimeComplete > m_currentRandomWaitTime)
                    {
                        DoMovementShift();
                    }
                }
            }
        }
    }

    protected void UpdateShift()
    {
        switch(m_shiftAnimState)
        {
            // Reached after the animation winds down; speed keeps dropping toward m_startSpeed
            // until ShiftDone resets it.
            case ShiftAnimationState.Idle:
                UpdateMovementSpeed(false);
                break;

            case ShiftAnimationState.TurningOnAnimation:
            {
                bool isDone = UpdateAnimation(true);
                if(isDone)
                {
                    m_shiftAnimState = ShiftAnimationState.AnimationOn;
                }

                UpdateMovementSpeed(true);
            }
            break;

            case ShiftAnimationState.AnimationOn:
            {
                Vector3 currentPos = MyDataCacheBehavior.Transform.position;
                Vector3 endPos = MyDataCacheBehavior.MoveBehavior.GetEndPosition();

                float distance = Vector3.Distance(currentPos, endPos);

                // Once within this distance of the move's end, the animation begins returning to
                // its undo values while speed keeps rising.
                if(distance <= m_currentShiftData.m_distanceBeforeEndingAnim)
                {
                    m_shiftAnimState = ShiftAnimationState.TurningOffAnimation;
                }

                UpdateMovementSpeed(true);
            }
            break;

            case ShiftAnimationState.TurningOffAnimation:
            {
                bool isDone = UpdateAnimation(false);
                if(isDone)
                {
                    m_shiftAnimState = ShiftAnimationState.Idle;
                }

                UpdateMovementSpeed(false);
            }
            break;
        }
    }

    /// <summary>
    /// Needs at least one entry in m_shiftMovement; with an empty list no shift happens.
    /// </summary>
    protected void DoMovementShift()
    {
        if(m_shiftMovement.Count == 0)
            return;

        m_isShifting = true;
        
        int index = UnityEngine.Random.Range(0, m_shiftMovement.Count);
        m_currentShiftData = m_shiftMovement[index];

        Vector3 direction = Vector3.zero;

        switch(m_currentShiftData.m_shiftDirection)
        {
            case ShiftDirection.Forward:
                direction = MyDataCacheBehavior.Transform.forward;
                break;

            case ShiftDirection.Right:
                direction = MyDataCacheBehavior.Transform.right;
                break;

            case ShiftDirection.Left:
                direction = MyDataCacheBehavior.Transform.right * -1.0f;
                break;

            case ShiftDirection.Back:
                direction = MyDataCacheBehavior.Transform.forward * -1.0f;
                break;

            case ShiftDirection.ForwardRight:
                // Diagonals add the two unit axes and renormalize, so every direction has length
                // one and moveDistance is the real travel.
                direction = (MyDataCacheBehavior.Transform.forward.normalized + MyDataCacheBehavior.Transform.right.normalized).normalized;
                break;

            case ShiftDirection.ForwardLeft:
                direction = (MyDataCacheBehavior.Transform.forward.normalized + (MyDataCacheBehavior.Transform.right * -1.0f).normalized).normalized;
                break;

            case ShiftDirection.BackRight:
                direction = ((MyDataCacheBehavior.Transform.forward * -1.0f).normalized + MyDataCacheBehavior.Transform.right.normalized).normalized;
                break;

            case ShiftDirection.BackLeft:
                direction = ((MyDataCacheBehavior.Transform.forward * -1.0f).normalized + (MyDataCacheBehavior.Transform.right * -1.0f).normalized).normalized;
                break;
        }

        // Float Random.Range includes both ends; the defaults give 10 to 20 units.
        float moveDistance = UnityEngine.Random.Range(m_currentShiftData.m_shiftMoveDistanceMin, m_currentShiftData.m_shiftMoveDistanceMax);
        Vector3 offset = direction * moveDistance;
        Vector3 endPos = MyDataCacheBehavior.Transform.position + offset;

        //Clamp it
        if (MonsterClient.Instance != null && MonsterClient.Instance.TileMap != null)
            endPos = MonsterClient.Instance.TileMap.ClampMoveTo(Vector3.zero, endPos);

        // ShiftDone is the arrival callback; if the move request is refused, it runs at once to
        // clear the dash state and restart the wait timer.
        if(!MyDataCacheBehavior.MoveBehavior.MoveTo_V3(endPos, ShiftDone))
        {
            ShiftDone(MyDataCacheBehavior.gameObject, null, false, DamageActionTypes.DAT_DEATH);
        }
        else
        {
            // Locked for the dash and unlocked again in ShiftDone.
            MyDataCacheBehavior.MoveBehavior.SetRotationLock(true);
            // Animator values start from their undo values and ramp toward the 'on' values in
            // TurningOnAnimation.
            m_currentMoveXVal = m_currentShiftData.m_animMoveX.m_animValueUndo;
            m_currentMoveYVal = m_currentShiftData.m_animMoveY.m_animValueUndo;
            m_shiftAnimState = ShiftAnimationState.TurningOnAnimation;

            //Set the current speed
            MyDataCacheBehavior.ActorData.BaseSpeedValue = m_currentShiftData.m_startSpeed;
        }
    }

    public void ShiftDone(GameObject a_movingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH)
    {
        MyDataCacheBehavior.MoveBehavior.SetRotationLock(false);

        // Snaps both animator parameters back even if the dash ended before the ramp finished.
        MyDataCacheBehavior.AnimationBehavior.SetValue(m_currentShiftData.m_animMoveX.m_animName, m_currentShiftData.m_animMoveX.m_animValueUndo);
        MyDataCacheBehavior.AnimationBehavior.SetValue(m_currentShiftData.m_animMoveY.m_animName, m_currentShiftData.m_animMoveY.m_animValueUndo);

        //Reset the speed
        MyDataCacheBehavior.ActorData.BaseSpeedValue = m_defaultSpeed;

        m_shiftAnimState = ShiftAnimationState.Idle;
        m_currentShiftData = null;
        m_isShifting = false;
        m_lastShiftTimeComplete = Time.time;

        CalculateRandomWaitTime();
    }

    protected void CalculateRandomWaitTime()
    {
        // Draws the next pause length in whole seconds from the bounds, which may have been
        // swapped.
        m_currentRandomWaitTime = NGUITools.RandomRange(m_randomTimeMinInc, m_randomTimeMaxInc);
    }

    protected bool UpdateAnimation(bool a_turningOn)
    {
        //Update x and y anims
        float animEndX = a_turningOn ? m_currentShiftData.m_animMoveX.m_animValueOn : m_currentShiftData.m_animMoveX.m_animValueUndo;
        bool reachedEndX = UpdateAnimValue(ref m_currentMoveXVal, m_currentShiftData.m_animMoveX, animEndX);

        float animEndY = a_turningOn ? m_currentShiftData.m_animMoveY.m_animValueOn : m_currentShiftData.m_animMoveY.m_animValueUndo;
        bool reachedEndY = UpdateAnimValue(ref m_currentMoveYVal, m_currentShiftData.m_animMoveY, animEndY);

        // The phase ends only when both parameters have arrived.
        return reachedEndX && reachedEndY;
    }

    protected bool UpdateAnimValue(ref float a_animValue, AnimatorDataValue a_animData, float a_animEndValue)
    {
        // True when the value is already at its end, in which case no step is taken and SetValue
        // is not called.
        bool doneOrNotValid = a_animValue == a_animEndValue;

        if(a_animValue < a_animEndValue)
        {
            doneOrNotValid = a_animValue >= a_animEndValue;
            if(!doneOrNotValid)
            {
                a_animValue += m_currentShiftData.m_animValueAdjustPerFrame;
                if(a_animValue >= a_animEndValue)
                {
                    // Snaps to the end so an overshoot never leaves the value past its target; for
                    // example, 0.09 + 0.025 becomes 0.1.
                    a_animValue = a_animEndValue;
                    doneOrNotValid = true;
                }
                
                MyDataCacheBehavior.AnimationBehavior.SetValue(a_animData.m_animName, a_animValue);
            }
        }
        else if(a_animValue > a_animEndValue)
        {
            doneOrNotValid = a_animValue <= a_animEndValue;
            if(!doneOrNotValid)
            {
                a_animValue -= m_currentShiftData.m_animValueAdjustPerFrame;
                if(a_animValue <= a_animEndValue)
                {
                    a_animValue = a_animEndValue;
                    doneOrNotValid = true;
                }
                
                MyDataCacheBehavior.AnimationBehavior.SetValue(a_animData.m_animName, a_animValue);
            }
        }

        return doneOrNotValid;
    }

    protected void UpdateMovementSpeed(bool a_faster)
    {
        float newSpeed;
        if (a_faster)
        {
            newSpeed = MyDataCacheBehavior.ActorData.BaseSpeedValue + m_currentShiftData.m_speedUpPerFrame;
        }
        else
        {
            newSpeed = MyDataCacheBehavior.ActorData.BaseSpeedValue - m_currentShiftData.m_speedDownPerFrame;
        }

        // The clamp keeps speed within m_startSpeed and m_maxSpeed, so slowing never drops below
        // the dash's start speed; only ShiftDone restores the default.
        float clampedSpeed = Mathf.Clamp(newSpeed, m_currentShiftData.m_startSpeed, m_currentShiftData.m_maxSpeed);

        MyDataCacheBehavior.ActorData.BaseSpeedValue = clampedSpeed;
    }
}
