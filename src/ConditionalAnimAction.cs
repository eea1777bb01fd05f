using UnityEngine;
using Platform.Logging;

public class ConditionalAnimAction : AnimationAction
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public ActionConditionList 		m_pConditions 		= new ActionConditionList();
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public AnimActionCommandBlock	m_pPassCommandBlock	= new AnimActionCommandBlock();

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public AnimActionCommandBlock	m_pFailCommandBlock	= new AnimActionCommandBlock();
	
	//
	//NOTE: Normal C# constructors do NOT get called when a class is loaded.
	//		Instead this constructor gets called to initialize the properties 
	//		of a sub-class.
	//		DO NOT use it to assign values on this class
	//
	public ConditionalAnimAction()
	{
	}
	
	public override void Play(EventParticipant a_participant)
	{
		if(a_participant == null) 				{	return;}
		if(m_pConditions == null)				{	return;}

		GameActionContext context = null;
		MonsterAnimationEventData animData = a_participant.GetDataByType<MonsterAnimationEventData>();
		if(animData == null)					{	return;}

		// Without an ability context a fresh one is built with only the owner as source, so
		// conditions that read ability data see none of it.
		if(animData.AbilityInstance == null || animData.AbilityInstance.Context == null)
		{
			context = new GameActionContext();
			context.SetSourceGameObject(animData.Owner);	
		}
		else
		{
			context = animData.AbilityInstance.Context;
		}
		
		bool success = true;	//Assume the passing won
		
		// The verdict is kept on the context, so nested conditionals that share one ability
		// context overwrite each other's result.
		CommandConditionalData conditional = context.GetDataByType<CommandConditionalData>(null);	//Check if the action already exists (It should since any instance get run against at least one condition)
		if(conditional == null)																		//If it doees not
		{
			conditional = new CommandConditionalData();												//Create one
			context.AddData(conditional);															//Add it to the context
		}
		
		conditional.SetPassed(m_pConditions.Evaluate(context));										//Assign the evaluation to the action
		
		// Only one branch runs. The value of success is never read afterwards.
		if(conditional.IsPassed())
			success &= m_pPassCommandBlock.ExecuteCommands(a_participant);
		else
			success &= m_pFailCommandBlock.ExecuteCommands(a_participant);	
	}
	
	public override void Initialize(GameObject a_owner)
	{
		base.Initialize(a_owner);
		
		if(m_pConditions != null)
			m_pConditions.Initialize();
		
		if(m_pPassCommandBlock != null)
			m_pPassCommandBlock.Initialize(a_owner);
		
		if(m_pFailCommandBlock != null)
			m_pFailCommandBlock.Initialize(a_owner);
	}
}
