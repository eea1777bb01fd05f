using UnityEngine;

//Attach this behavior to objects that can be pushed.
//Change the template settings to reflect the behaviors
//such as whether the object can be basic attacked.
public class PushableBehavior : BehaviorInstance 
{
    private DataCacheBehavior m_dataCacheBehavior;

	public override void OnAddToWorld()
    {
		base.OnAddToWorld();
        m_dataCacheBehavior = gameObject.GetComponentInChildren<DataCacheBehavior>();
	}

    //-----------------------------------------------------------------------------
    // Based on the template settings, determine whether this object
    // can be pushed.
    //-----------------------------------------------------------------------------
    public bool CanBePushed()
    {
        PushableBehaviorTemplate template = m_pTemplate as PushableBehaviorTemplate;

        bool entityHealthOk = true;

        //If we have an actor data, check the health percentage
        if (m_dataCacheBehavior && m_dataCacheBehavior.ActorData)
        {
            // Health over MaxHealth as a fraction; 40 of 80 gives 0.5, which passes a threshold of
            // 0.5. A zero MaxHealth makes this infinite or NaN, and then the check fails.
            float healthPercent = m_dataCacheBehavior.ActorData.Health/m_dataCacheBehavior.ActorData.MaxHealth;
            // Assumes the template is a PushableBehaviorTemplate; otherwise template is null here
            // and below.
            entityHealthOk = healthPercent <= template.m_pushHealthPercent;
        }

        // Objects without ActorData skip the health check and depend only on m_canBePushed.
        return template.m_canBePushed && entityHealthOk; 
    } 
}
