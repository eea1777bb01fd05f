/// <summary>
/// Actor data carrying one saved localized description text.
/// </summary>
public class DescriptionData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public LocalizationText	m_description		= new LocalizationText();

	public DescriptionData()
	{
		
	}
}
