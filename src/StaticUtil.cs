/*
 * Finds the single most-derived subclass of a type across all loaded assemblies, and returns null
 * when none exists.
 */
using System;
using System.Reflection;


public static class StaticUtil
{
    public static Type FindDerivedType( Type a_pType )
    {
        Type uniqueDverivedType = null;

        Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
        foreach( Assembly assembly in assemblies )
        {
            Type[] types = assembly.GetTypes();
            foreach( Type type in types )
            {
                if( type.IsSubclassOf( a_pType ) )
                {
                    // A candidate replaces the current one only if it derives from it. With T←A←B
                    // the result is B in either scan order, while unrelated A and C that both
                    // derive from T throw.
                    if( uniqueDverivedType == null || type.IsSubclassOf( uniqueDverivedType ) )
                    {
                        uniqueDverivedType = type;
                    }
                    else if( !uniqueDverivedType.IsSubclassOf( type ) )
                    {
                        throw new Exception( "Found more than one type derived from " + a_pType.Name + ". Found " + type.Name + " and " + uniqueDverivedType.Name + "." );
                    }
                }
            }
        }

        return uniqueDverivedType;
    }
}
