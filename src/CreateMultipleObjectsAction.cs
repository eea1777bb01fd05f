/*
 * Spawns a variable number of objects from the inherited prefab at the source, each through
 * CreateObject. The count is fixed when min and max match; otherwise it is drawn between them,
 * both bounds included.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;



public class CreateMultipleObjectsAction : CreateObjectAction
{
    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public int m_iMinObjects = 1;

    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public int m_iMaxObjects = 1;

    public override bool RunCommand( GameActionContext a_context )
    {
        if (a_context == null)
        {
            return true;
        }

        if (!m_objectPrefab)
        {
            return true;
        }

        GameObject source = a_context.SourceGameObject;
        if (!source)
        {
            return true;
        }

        int numberToCreate;
        if (m_iMinObjects == m_iMaxObjects)
        {
            numberToCreate = m_iMinObjects;
        }
        else
        {  
            // Unity's integer Random.Range excludes the maximum, so one is added to it. For example,
            // min 1 and max 3 gives 1, 2 or 3.
            numberToCreate = Random.Range(m_iMinObjects, m_iMaxObjects + 1);
        }

        // Each call places and sets up one object on its own. A failed creation returns null, is
        // ignored, and does not stop the loop.
        for (int i = 0; i < numberToCreate; ++i)
        {
            GameObject currentCreatedObject = CreateObject(source, a_context );
        }

        return true;
    }

 
}
