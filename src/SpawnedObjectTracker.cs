using UnityEngine;
using System;

[Serializable]
public class SpawnedObjectTracker : SpawnTracker
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject					m_trackedObject = null;
	protected int						m_templateId = 0;		
	
	public		SpawnedObjectTracker(){}
	public SpawnedObjectTracker(int a_nMaxInstances, GameObject a_trackedObject) :
		base(a_nMaxInstances)
	{
		m_trackedObject = a_trackedObject;
	}
	
	public int		TemplateId{get{return m_templateId;}}

	public override int		GetIdFromObject(GameObject a_object)
	{
		int iObjectId = 0;
		
		if(a_object)
		{
			TemplateID templateId = a_object.GetComponent<TemplateID>();
			if (templateId != null)
			{
				return (int)templateId;
			}
		}
		
		return iObjectId;
	}
	
	public override void	AddInstance()
	{
		base.AddInstance();
		
		if(m_numInstances > m_nMaxInstances){
#if UNITY_EDITOR
			DebugUtils.Assert(m_numInstances <= m_nMaxInstances,
							  "Alert: " + this.GetType().ToString() +
							  " has " + m_numInstances +
							  " instances alive while tracking " + NumObjectsTracked +
							  " which is " + (m_numInstances - NumObjectsTracked) + " instances above the max of " +
							  m_nMaxInstances + ". You probably want to increase SpawnedObjectTracker.Data.MaxNumAllowed to " + m_numInstances);
#endif
		}
	}
	
	public override void	RemoveInstance()
	{
		base.RemoveInstance();
		if(m_numInstances < 0){
			m_numInstances = 0;
		}
	}
	
	public override void	Initialize()
	{
		base.Initialize();
		
		if( ! m_trackedObject){
			return;
		}

		TemplateID templateId = m_trackedObject.GetComponent<TemplateID>();
		if (templateId)
		{
			m_templateId = (int)templateId;
			m_trackerId = m_templateId;
		}
	}
	
	public override void	DumpData()
	{
	}
}
