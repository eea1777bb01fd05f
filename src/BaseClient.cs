/*
 * The game's singleton client component. It sets up the global random seed, timer wheel and pool
 * manager in Start, and drives the timer wheel each frame. Pausing works by reference counting and
 * sets Time.timeScale. Listeners hear about it only when the first pause begins and the last one
 * ends. Level loads clear cached assets and notify the timer wheel.
 */
using System;
using UnityEngine;
using Platform.Logging;

public class BaseClient : MonoSingleton<BaseClient>
{
    // Event for notifying when the game is paused or unpaused.
    public delegate void OnGamePauseHandler( object sender, bool pauseState );
    /// <summary>
    /// Raised with true when the pause count leaves 0 and with false when it returns to 0. Nested
    /// calls in between raise nothing.
    /// </summary>
    public event OnGamePauseHandler OnGamePause; 
    
    // Members to hold the global timer and locale.
    protected string         m_locale = "English";
    protected TimerWheel     m_pTimerWheel;
    protected PoolManager    m_poolManager;
    
    protected UnityEngine.Camera m_gameCamera;
    protected UnityEngine.Camera m_uiCamera;
    protected FollowCamera       m_followCamera;
    
    protected string m_levelLoadedName;
    protected bool   m_isLevelReloaded;

    /// <summary>
    /// Number of outstanding Pause calls. Time is frozen while it is above 0.
    /// </summary>
    protected int m_pauseCounter;

    public PoolManager PoolManager
    {
        get { return m_poolManager; }
    }
    
    public UnityEngine.Camera GameCamera
    {
        get { return m_gameCamera; }
        set { m_gameCamera = value; }
    }

    public FollowCamera FollowGameCamera
    {
        get { return m_followCamera; }
    }
    
    public UnityEngine.Camera UICamera
    {
        get { return m_uiCamera; }
    }
    
    public string LoadedLevelName
    {
        // Falls back to Unity's current level name when no name was recorded or it is empty.
        get { return (!string.IsNullOrEmpty(m_levelLoadedName)) ? m_levelLoadedName : Application.loadedLevelName; }
    }
    
    public bool IsLevelReloaded
    {
        get { return m_isLevelReloaded; }
    }

    /// <summary>
    /// Refuses to build when Constants.CLIENT_TYPE does not derive from BaseClient. Otherwise the
    /// new GameObject gets that client component plus an EventManager.
    /// </summary>
    protected static GameObject CreateSingleton()
    {
        if( !typeof(BaseClient).IsAssignableFrom( Constants.CLIENT_TYPE ) )
        {
            throw new System.Exception("[BaseClient] -- Trying to add a component type that is not typeof(BaseClient). Change Constants.CLIENT_TYPE to a type that inherits BaseClient.");
        }

        GameObject go = new GameObject( Constants.CLIENT_NAME );
        go.AddComponent( Constants.CLIENT_TYPE );
        go.AddComponent<EventManager>();

        return go;
    }

    public virtual void Start()
    {
        // Make sure the audio manager is setup.
        AudioManager.Instance();

        // initialize a Randome Number object
        TimeSpan ts = (DateTime.UtcNow - new DateTime(1970, 1, 1));
        // Whole seconds since the Unix epoch, so clients started within the same second share a
        // seed.
        int seed = (int)ts.TotalSeconds;
        RandomNumber.m_global = new RandomNumber(seed);

        // Create a timer wheel.
        if (TimerWheel.sm_Instance == null)
        {
            m_pTimerWheel = new TimerWheel();
        }
        else
        {
            m_pTimerWheel = TimerWheel.sm_Instance;
        }
        
        Application.runInBackground = true;
        
        m_poolManager = new PoolManager();

        bool metalRenderer = SystemInfo.graphicsDeviceVersion.StartsWith("Metal");
        if (metalRenderer)
        {
            Platform.Logging.Logger.LogStatus("BaseClient", "Using Metal rendering");
        }
    }

    /// <summary>
    /// Destroys only this component, not the GameObject that holds it.
    /// </summary>
    public virtual void Stop()
    {
        if (m_pTimerWheel != null)
        {
            m_pTimerWheel.Stop();
        }

        // Destroy the singleton.
        UnityEngine.Object.Destroy( this );
    }
    
    public virtual void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// A negative count is clamped to 0 first. Only the call that starts at 0 freezes time and
    /// raises the event.
    /// </summary>
    public virtual void Pause()
    {
        if (m_pauseCounter < 0)
        {
            m_pauseCounter = 0;
        }

        if (m_pauseCounter == 0)
        {
            Time.timeScale = 0.0f;

            if (OnGamePause != null)
            {
                OnGamePause(this, true);
            }
        }

        m_pauseCounter++;
    }

    /// <summary>
    /// Extra calls at 0 are ignored. Example: after two Pause calls, the first Unpause leaves time
    /// frozen and the second restores a time scale of 1.
    /// </summary>
    public virtual void Unpause()
    {
        if (m_pauseCounter == 0)
        {
            return;
        }

        if (m_pauseCounter == 1)
        {
            Time.timeScale = 1.0f;

            if (OnGamePause != null)
            {
                OnGamePause(this, false);
            }
        }

        m_pauseCounter--;
    }

    /// <summary>
    /// Reads the time scale, so a time scale of 0 set elsewhere also counts as paused, regardless
    /// of the counter.
    /// </summary>
    public virtual bool IsPaused()
    {
        return Time.timeScale == 0.0f;
    }
    
    public virtual void Update()
    {
        if (m_pTimerWheel != null)
        {
            m_pTimerWheel.Update();
        }
    }
    
    /// <summary>
    /// Drops cached asset references before asking Unity to unload unused assets, so that assets
    /// referenced only by that cache can be freed.
    /// </summary>
    public virtual void OnLevelWasLoaded()
    {
        AssetRef.ClearAllCached();

        Resources.UnloadUnusedAssets();
        
        if (m_pTimerWheel != null)
        {
            m_pTimerWheel.OnLevelWasLoaded();
        }
    }

    public virtual void StartGame()
    {

    }
    
    /// <summary>
    /// Creates a core object for every scene GameObject returned by the search that carries a
    /// CoreObjectTemplate.
    /// </summary>
    public void InitializeSceneObjects( )
    {
        // Process any objects in the scene that are flagged to exist as coreobjects and aren't actively pooling.
        GameObject[] goList = (GameObject[])UnityEngine.Object.FindObjectsOfType( typeof(GameObject) );
        
        foreach ( GameObject go in goList )
        {
            CoreObjectTemplate template = go.GetComponent<CoreObjectTemplate>();
            if (template == null)
                continue;

            CoreObjectFactory.cofSingleton.CreateCoreObject( go );
        }
    }
}
