using UnityEngine;
using Platform.Logging;

/**
 * Class Name:  EnableIceDestruction
 * Description: This class kicks off adds unity behavior to the owner itself.  This behavior monitors the various elements
 *              of the object and will remove the object as the various elements are removed.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class EnableIceDestruction : KeyFrameAction
{
    #region Constructor/Destructor/Member Data

    /// <summary>
    /// The ice element object passed to the IceDestruction behavior. When it is null, nothing is
    /// installed.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_IceElement = null;

    public EnableIceDestruction()
    {
    }

    #endregion

    #region Overridden / Extended Base Class Methods

    /**
     * @fn              RunCommand
     * @brief           This kicks off the process of destroying the source of the effect.
     * @param           a_context      A game action context.
     * @return          BOOL.
     */
    public override bool RunCommand(GameActionContext a_context)
    {
        // Validate.
        if (a_context == null || m_IceElement == null) return true;

        // The behavior is added to the source object, not to the action's owner.
        GameObject sourceObject = a_context.SourceGameObject;
        if (sourceObject == null) return true;

        // Add the destruction behavior.
        IceDestruction destructionBehavior = sourceObject.AddComponent(typeof(IceDestruction).ToString()) as IceDestruction;
        // AddComponent by type name returns null if the name does not resolve to an IceDestruction
        // component.
        if (destructionBehavior == null)
        {
            LogAction(a_context, LogLevel.Error, "No IceDestruction behavior found on " + sourceObject.name);
            return true;
        }

        // Set the parameters and let execution begin.
        destructionBehavior.Context = a_context;
        // Both properties are assigned right after AddComponent, in the same frame.
        destructionBehavior.ElementObject = m_IceElement;

        // Exiting.
        return true;
    }

    #endregion
}
