using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Platform.Logging;

namespace Store
{
    /// <summary>
    /// Primary interface to the item purchasing system for use in native projects.
    /// </summary>
    public class Manager : MonoBehaviour
    {
        /// <summary>
        /// Accessor to the built singleton instance.
        /// </summary>
        private static Manager Instance
        {
            // Every static member goes through this accessor, so the first touch of any of them
            // builds the singleton.
            get
            {
                return Singleton<Manager>.Instance();
            }
        }

        private Factory m_itemFactory;
        /// <summary>
        /// Accessor to the item factory, created on first use.
        /// </summary>
        public static Factory ItemFactory
        {
            get
            {
                // The factory is built lazily on first access and reused after that; it is never
                // reset here.
                if (Instance.m_itemFactory == null)
                {
                    Instance.m_itemFactory = Factory.CreateFactory("ItemFactory");
                }
                return Instance.m_itemFactory;
            }
        }

        public static void OpenStore()
        {
            // Opening is refused until accounting has initialized, and the caller gets the
            // exception synchronously before any coroutine starts.
            if (!Accounting.Exchange.IsInitialized)
            {
                throw new System.InvalidOperationException("Accounting.Exchange must be initialized first");
            }
            Instance.StartCoroutine(Instance.OpenCR());
        }

        private bool m_open = false;
        public static bool IsOpen
        {
            get
            {
                return Instance.m_open;
            }
        }

        private IEnumerator OpenCR()
        {
            // The native store, catalog and purchasing start only on the first open. A later call
            // skips them and just refreshes the catalog.
            if (!IsOpen)
            {
                while (!ClientConfig.Instance().IsInitialized)
                {
                    yield return null;
                }
                // These start in sequence, and each one waits for the previous one to finish. The
                // catalog needs a running native store, and purchasing needs a loaded catalog.
                yield return StartCoroutine(NativeStore.Start());
                yield return StartCoroutine(Catalog.Start());
                yield return StartCoroutine(Purchasing.Start());
            }

            // The refresh runs on every open, even when the store is already open.
            Catalog.UpdateFromServer(string.Empty);
            while (!Catalog.IsCatalogLoaded)
            {
                yield return null;
            }
            // The open flag is set only after the catalog reports it is loaded. If the catalog
            // never loads, the store never counts as open.
            m_open = true;
            yield break;
        }

        private void Start()
        {
        }

        /// <summary>
        /// Tells the destroy function what to destroy (in this case, the singleton)
        /// </summary>
        private void OnDestroy()
        {
            Singleton<Manager>.DestroyInstance(this);
        }

        /// <summary>
        /// Cleanup that must be done before execution ends.
        /// </summary>
        private void OnApplicationQuit()
        {
            // The singleton is told about the quit before the subsystems stop, and the object is
            // destroyed straight away rather than at the end of the frame.
            Singleton<Manager>.OnApplicationQuit();
            Catalog.Stop();
            NativeStore.Stop();
            Purchasing.Stop();
            UnityEngine.Object.DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Pauses the native store when the application is paused and resumes it when the application resumes.
        /// </summary>
        /// <param name="pauseStatus"></param>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Pausing stops the native store. Resuming restarts it on the background worker, but
            // only when it is inactive and not already starting.
            if (pauseStatus)
            {
                NativeStore.OnPause();
            }
            else
            {
                NativeStore.OnResume();
            }
        }

        private void TestCallback(string testString)
        {

        }
    }
}
