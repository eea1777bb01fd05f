/*
 * Provides one lazily built instance per type T. Instance() takes a lock and marks the type as
 * initializing. CreateInstance then picks the most-derived subclass of T, finds or builds a
 * MonoBehaviour on a GameObject or constructs a plain object, prefers a static CreateSingleton
 * factory when one exists, and finally calls OnCreateInstance if present. Static flags per closed
 * generic type record the initializing, initialized, error and shutdown states. These flags decide
 * whether a later call builds, returns null or throws. DestroyInstance clears the stored instance
 * so that a new one can be built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System;
using System.Text;


public class Singleton< T > where T : class
{
    private static T sm_Instance = null;
    
    private static readonly object sm_Lock = new object();
    
    public Singleton()
    {
        // Constructing after an instance is stored throws. While creation runs the stored instance
        // is still null, so this check passes then.
        if( Singleton<T>.sm_Instance != null )
        {
            throw new Exception( "[Singleton] -- Attempting to create multiple instances of " + typeof( T ) );
        }
    }


    public static T Instance()
    {
        // Once an instance is stored, callers return it without locking. The check is repeated
        // inside the lock so that two threads cannot both create it.
        if( Singleton< T >.sm_Instance == null )
        {
            lock( sm_Lock )
            {
                if( Singleton< T >.sm_Instance == null )
                {
                    // The lock is re-entrant on one thread, so a nested Instance() call made
                    // during creation (for example from OnCreateInstance) reaches this point and
                    // throws instead of recursing.
                    if( Singleton<T>.Initializing == true )
                    {
                        throw new Exception( "[Singleton] -- Making an Instance call of Type<" + typeof( T ) + "> while Initializing the singleton GameObject." );
                    }

                    // With no stored instance, these flags mean creation already ran (possibly
                    // yielding null), failed, or the application is quitting. Null is then
                    // returned rather than building again, and a failed creation is never retried.
                    if( Singleton<T>.Initialized == true || Singleton<T>.HasError == true || Singleton<T>.ShuttingDown == true )
                    {
                        return null;
                    }

                    Singleton<T>.Initializing = true;

                    try
                    {
                        T instance = CreateInstance();
                        Singleton<T>.Initialized = true;
                        Singleton<T>.sm_Instance = instance;
                    }
                    catch
                    {
                        // A failure is recorded for this T for good, and the exception is rethrown
                        // to the caller.
                        Singleton<T>.HasError = true;
                        throw;
                    }
                    finally
                    {
                        Singleton<T>.Initializing = false;
                    }
                }
            }
        }

        return Singleton< T >.sm_Instance;
    }


    public static void VerifyCreate( T a_instance )
    {
        if( Singleton<T>.sm_Instance == null )
        {
            throw new System.Exception( "[Singleton -- Error Verifying Instance of " + typeof( T ) + ". Instance value is null." );
        }
        else if( Singleton<T>.sm_Instance != a_instance )
        {
            throw new System.Exception( "[Singleton -- Error Verifying Instance of " + typeof( T ) + ". Instance of static [" + Singleton<T>.sm_Instance + "] is not the same as this instance [" + a_instance + "]." );
        }
    }


    public static void DestroyInstance( T a_instance )
	{
		// Only the current instance can be released, and any other object is ignored. HasError and
		// ShuttingDown stay set.
		if( Singleton< T >.sm_Instance != null && a_instance == Singleton< T >.sm_Instance )
		{
			Singleton< T >.sm_Instance = null;
			Singleton< T >.Initialized = false;
		    Singleton<T>.Initializing = false;
		}
	}
	
    public static void OnApplicationQuit()
    {
        // After this, Instance() returns null whenever no instance is stored, but an existing
        // instance is still returned.
        Singleton<T>.ShuttingDown = true;
    }

    public static bool HasInstance
    {
        get { return Singleton<T>.sm_Instance != null; }
    }

    protected static bool Initialized
    {
        get;
        private set;
    }

    public static bool Initializing
    {
        get;
        private set;
    }

    public static bool ShuttingDown
    {
        get;
        private set;
    }

    protected static bool HasError
    {
        get;
        private set;
    }


    private static T FindTObjectInScene( System.Type a_pType )
    {
        var loadedObjects = new List<MonoBehaviour>();

        // FindObjectsOfTypeAll also reports inactive objects, so only components whose GameObject
        // is active in the hierarchy are counted.
        var objects = Resources.FindObjectsOfTypeAll( a_pType );
        foreach( UnityEngine.Object o in objects )
        {
            MonoBehaviour objHR = (MonoBehaviour)o;
            if( objHR.gameObject != null && objHR.gameObject.activeInHierarchy == true )
            {
                loadedObjects.Add( objHR );
            }
        }

        // Error-check to ensure there isn't possibly an old instances still in scene.
        {
            // Looks for a GameObject carrying T's name, which is the name CreateMonoSingleton
            // gives new objects. If that object lacks the component, it is destroyed at once.
            var existing = GameObject.Find(typeof(T).Name);
            if (existing != null)
            {
                var firstRefInScene = existing.GetComponent( a_pType ) as MonoBehaviour;
                if (firstRefInScene == null)
                {
                    GameObject.DestroyImmediate(existing);
                }
            }
        }

        // Two or more active components is an error that lists each one with its instance ID.
        // Exactly one component is reused, and none yields null.
        if( loadedObjects.Count > 1 )
        {
            var error = new System.Text.StringBuilder();
            error.Append( "[Singleton] -- Multiple Singleton Objects Error! " + 
                               loadedObjects.Count + 
                               " objects of type " + typeof( T ) + 
                               " found loaded.\n" );

            foreach( MonoBehaviour objHR in loadedObjects )
            {
                error.Append( objHR + " instanceID= " + objHR.GetInstanceID() + "\n" );
            }

            throw new System.Exception( error.ToString() );
        }

        return ( loadedObjects.Count == 1 ) ? (loadedObjects[ 0 ] as T) : null;
    }


    private static T CreateCustomSingleton( System.Type a_pType )
    {
        T instance = null;

        // FlattenHierarchy lets a static CreateSingleton declared on a base class be found, and it
        // is invoked with no arguments.
        MethodInfo method = a_pType.GetMethod( "CreateSingleton", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy );
        if( method != null )
        {
            // A factory may return the built GameObject instead of the component (BaseClient does).
            object created = method.Invoke( null, null );
            instance = ( created is GameObject ) ? ( (GameObject)created ).GetComponent( typeof( T ) ) as T : created as T;
        }

        return instance;
    }


    private static T CreateMonoSingleton( System.Type a_pType )
    {
        T instance = FindTObjectInScene( a_pType );

        // If it is still null, create a new instance (using the GameObject Factory or a new GameObject)
        if( instance == null )
        {
            instance = CreateCustomSingleton( a_pType ); // this is a call to trigger the custom factory functionality.

            if( instance == null )
            {
                // The GameObject is named after T, not after the derived type, which matches the
                // name searched for in FindTObjectInScene.
                GameObject obj = new GameObject( typeof(T).Name );
                instance = obj.AddComponent( a_pType ) as T;
            }

            // Only newly built objects are configured, so a component found in the scene keeps its
            // own hide flags and load behaviour.
            ConfigureMonoSingleton( instance, a_pType );
        }

        return instance;
    }


    private static T CreateTSingleton( System.Type a_pType )
    {
        T instance = CreateCustomSingleton( a_pType );

        if( instance == null )
        {
            // Plain classes without a factory need a parameterless constructor here.
            instance = Activator.CreateInstance( a_pType ) as T;
        }

        return instance;
    }


    protected static T CreateInstance()
    {
        T instance = null;

        // The most-derived subclass is built when one exists, so Singleton<Base>.Instance() can
        // return a subclass object.
        Type derivedType = StaticUtil.FindDerivedType( typeof( T ) );
        if( derivedType == null )
        {
            derivedType = typeof( T );
        }

        if( derivedType.IsSubclassOf( typeof( MonoBehaviour ) ) )
        {
            instance = CreateMonoSingleton( derivedType );
        }
        else
        {
            instance = CreateTSingleton( derivedType );
        }

        MethodInfo method = derivedType.GetMethod( "OnCreateInstance", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic );
        if( method != null )
        {
            method.Invoke( instance, null );
        }

        return instance;
    }

    private static void ConfigureMonoSingleton(T a_instance, System.Type a_pType)
    {
        // configure the invincibleness, and other attributes

        var behaviour = (a_instance as MonoBehaviour);

        var go = behaviour.gameObject;

        HideFlags hideFlags = HideFlags.DontSave & ~HideFlags.DontSaveInBuild & ~HideFlags.DontSaveInEditor & HideFlags.NotEditable;

        MethodInfo method = a_pType.GetMethod( "GetSingletonHideFlags", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public );
        if( method != null )
        {
            hideFlags = (HideFlags)method.Invoke( a_instance, null );
        }

        go.hideFlags = hideFlags;

        // Objects survive scene loads unless a static GetSingletonDestroyOnLoad returns true.
        bool destroyOnLoad = false;
        method = a_pType.GetMethod("GetSingletonDestroyOnLoad", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
        if( method != null )
        {
            destroyOnLoad = (bool)method.Invoke(a_instance, null);
        }

        if( !destroyOnLoad ) // Abilty to have yourself destroy on load
        {
            GameObject.DontDestroyOnLoad(go);
        }
    }
}
