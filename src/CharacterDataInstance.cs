/// <summary>
/// Wraps a character template with an unlock flag; both name properties pass through to the
/// template and give null while no template is assigned.
/// </summary>
public class CharacterDataInstance
{
    public CharacterDataInstance()
    {
    }

    public CharacterDataTemplate Template { get; set; }
    public virtual bool Unlocked { get; set; }

    public string DebugName
    {
        get
        {
            return Template == null ? null : Template.m_characterName;
        }
    }

    public string LocalizedName
    {
        get
        {
            return Template == null ? null : Template.LocalizedName;
        }
    }
}
