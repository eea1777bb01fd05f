using System;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Holds an ordered list of actions that runs as one unit, such as the pass or fail branch of a
/// conditional.
/// </summary>
[System.Serializable]
public class AnimActionCommandBlock 
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE | PropertyFlags.PF_ENUM)]
	public SerializedList m_commandList = new SerializedList(typeof(AnimationAction));
	
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public AnimActionCommandBlock()
	{
	}
	
	/// <summary>
	/// The saved list has to be told its element type again before loading, or its entries would
	/// not be rebuilt as AnimationAction instances.
	/// </summary>
	public void OnPostLoad()
	{
		m_commandList.SetListType(typeof(AnimationAction));
		m_commandList.LoadList();
	}
    	
	public SerializedList GetCommandList()				{	return m_commandList;}
	
	public virtual void Initialize(GameObject a_owner)
	{
		foreach(AnimationAction act in m_commandList)
		{
			act.Initialize(a_owner);
		}
	}
	
	/// <summary>
	/// Actions run in list order against the same participant, so a later action sees any targets
	/// an earlier one stored in the context. The result is always true, whatever the actions do.
	/// </summary>
	public bool ExecuteCommands(EventParticipant a_participant)
	{
		if(a_participant == null) //No participants, meaning no targets
		{	
			return true;	//Success since we don't need to do anything
		}
		
		foreach(AnimationAction act in m_commandList)
		{
			act.Play(a_participant);
		}
		 
		return true;
	}
}
