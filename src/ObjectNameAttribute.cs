using System;

/// <summary>
/// One name per class; the string names a field of the derived class rather than holding the name
/// itself.
/// </summary>
[AttributeUsage( AttributeTargets.Class, AllowMultiple = false )]
public class ObjectNameAttribute : Attribute
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="a_sObjectNameField">Unique object name field of the derived object class.</param>
    public ObjectNameAttribute( string a_sObjectNameField )
    {
        m_sObjectNameField = a_sObjectNameField;
    }

    /// <summary>
    /// Unique object name field of the derived object class.
    /// </summary>
    public string m_sObjectNameField;
}
