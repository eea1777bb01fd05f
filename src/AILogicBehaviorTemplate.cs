/*
 * Saved template holding the movement and AI logic lists that AILogicBehavior clones; OnPostLoad
 * sets each list's element type again after loading.
 */
using UnityEngine;

[AddComponentMenu("Game/Behaviors/AI Logic Behavior Template")]
public class AILogicBehaviorTemplate : BehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_movementLogic = new SerializedList(typeof(AIMovementLogic));
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_aiLogic = new SerializedList(typeof(AILogic));
    
    public override string BehaviorName()
    {
        return "AILogicBehavior";
    }

    public void OnPostLoad()
    {
        m_aiLogic.SetListType(typeof(AILogic));
        m_movementLogic.SetListType(typeof(AIMovementLogic));
    }
}
