using System.Collections.Generic;

public class ElementalImmunityData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool	m_bImmuneToVoltBlast;		//Check this if the player should be immune to VoltBlast
	
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<ElementType>	m_immunityList	= new List<ElementType>();
	
	public ElementalImmunityData() 
	{
	}

	/// <summary>
	/// Starts the immunity list with one element type.
	/// </summary>
	public ElementalImmunityData(ElementType a_type)
	{
		m_immunityList.Add(a_type);
	}
}
