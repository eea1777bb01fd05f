/// <summary>
/// Element kinds, with ELEMENT_NONE at 0 followed by fire, ice and volt.
/// </summary>
public enum ElementType
{
    ELEMENT_NONE,
    ELEMENT_FIRE,
    ELEMENT_ICE,
    ELEMENT_VOLT,
}
