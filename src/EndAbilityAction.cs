using Platform.Logging;
using UnityEngine;

/** Class:      EndAbilityAction
 *  Description: This class is responsible for stopping the executing ability stage.
 */
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class EndAbilityAction : KeyFrameAction
{
    /// <summary>
    /// Only a constructor is declared here; any run behavior comes from KeyFrameAction.
    /// </summary>
    public EndAbilityAction()
    {
    }
}
