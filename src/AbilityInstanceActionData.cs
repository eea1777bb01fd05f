/// <summary>
/// Command action data holding one AbilityInstance; the constructor, the Instance property and
/// SetInstance/GetInstance all read or write the same field, which stays null after the
/// parameterless constructor.
/// </summary>
public class AbilityInstanceActionData : CommandActionData
{
    protected AbilityInstance m_instance;

    public AbilityInstanceActionData() {}

    public AbilityInstanceActionData(AbilityInstance a_instance) 
    {
        m_instance = a_instance;
    }

    public AbilityInstance Instance { get { return m_instance; } set { m_instance = value; } }

    public void SetInstance(AbilityInstance a_instance)
    {
        m_instance = a_instance;
    }

    public AbilityInstance GetInstance()
    {
        return m_instance;
    }
}
