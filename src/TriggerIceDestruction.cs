using UnityEngine;
using Platform.Logging;

/**
 * Class Name:  TriggerIceDestruction
 * Description: This class starts destruction of an object to allow for destruction behaviors to take over.
 *              It assumes that an EnableIceDestruction has been run which installs the IceDestruction component.
 */
 [PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class TriggerIceDestruction : KeyFrameAction
{
    #region Constructor/Destructor/Member Data

    public TriggerIceDestruction()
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
        if (a_context == null) return true;

        // Requires an IceDestruction installed earlier by EnableIceDestruction; otherwise an error
        // is logged.
        GameObject sourceObject = a_context.SourceGameObject;
        if (sourceObject == null) return true;

        // Searches children as well, unlike EnableIceDestruction, which adds the component to the
        // source itself.
        IceDestruction destructionBehavior = sourceObject.GetComponentInChildren<IceDestruction>();
        if (destructionBehavior == null)
        {
            LogAction(a_context, LogLevel.Error, "No Ice Destruction behavior found on source!");
            return true;
        }

        if (destructionBehavior != null) destructionBehavior.StartDestruction();

        // Exiting
        return true;
    }
    #endregion
}
