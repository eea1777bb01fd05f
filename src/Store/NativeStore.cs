/*
 * Wraps a native store backend behind static methods that share state through a singleton. Each
 * request asks the backend for an IStoreTask, starts the shared task processor if it is not
 * running, and queues the task wrapped in a StoreTask to run in the background. Start and OnResume
 * set a starting flag that the Started or Resumed callback clears. Start yields every frame until
 * that happens, so a coroutine caller such as Manager's open sequence can wait until the backend
 * is ready. Stop halts the backend if it is active, then stops the processor and destroys the
 * singleton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

namespace Store
{
    /// <summary>
    /// Interface for a native store system.
    /// </summary>
    internal class NativeStore
    {
        /// <summary>
        /// Contract for a backend: every member except Active, Stop and OnPause returns an
        /// IStoreTask for NativeStore to queue, and the callback argument is handed to the backend
        /// with the request.
        /// </summary>
        public interface Interface
        {
            bool Active { get; set; }
            IStoreTask Start(OnStarted a_callback);
            void Stop();
            IStoreTask OnResume(OnStarted a_callback);
            void OnPause();
            IStoreTask GetCatalog(string[] a_skuList, CatalogCallback a_callback);
            IStoreTask GetPendingPurchases(PurchaseCallback a_callback);
            IStoreTask InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback);
            IStoreTask FulfillPurchase(string a_token, FulfillmentCallback a_callback);
        }

        /// <summary>
        /// Every static member reaches the flag, backend and processor through this accessor, so
        /// they are shared by all callers.
        /// </summary>
        private static NativeStore Instance
        {
            get
            {
                return Singleton<NativeStore>.Instance();
            }
        }

        /// <summary>
        /// Delegate to be called when another Task has finished.
        /// </summary>
        public delegate void OnStarted();

        /// <summary>
        /// Set once in the constructor; AndroidInterface is the only backend created here.
        /// </summary>
        private Interface m_interface;
        /// <summary>
        /// True from a Start or OnResume request until its Started or Resumed callback runs, which
        /// blocks a second start or resume while one is pending.
        /// </summary>
        private bool ms_starting = false;
        /// <summary>
        /// One queue for every store request, started lazily by whichever request runs while it is
        /// inactive.
        /// </summary>
        private TaskProcessor ms_TaskProcessor = new TaskProcessor();

        public NativeStore()
        {
            m_interface = new AndroidInterface();
        }

        /// <summary>
        /// Callback for the start function- called when NativeStore.Start finishes execution.
        /// </summary>
        private static void Started()
        {
            Catalog.LogStatus("NativeStore::Started");
            // Clearing the flag is what releases the wait loop in Start.
            Instance.ms_starting = false;
        }

        /// <summary>
        /// Callback for the resume function- called when NativeStore.Resume finishes execution.
        /// </summary>
        private static void Resumed()
        {
            Catalog.LogStatus("NativeStore::Resumed");
            // OnResume does not wait, but clearing the flag lets a later Start or OnResume go
            // ahead.
            Instance.ms_starting = false;
        }

        /// <summary>
        /// Whether or not the storeAssets system is loaded and active.
        /// </summary>
        public static bool Active
        {
            get
            {
                // False when there is no instance; otherwise it reports the backend's own state.
                return Instance != null && Instance.m_interface.Active;
            }
        }

        /// <summary>
        /// Asynchronous start function- will start the native store systems.
        /// </summary>
        public static IEnumerator Start()
        {
            Catalog.LogStatus("NativeStore::Start");
            // When the backend is already active or a start is pending, nothing is queued and the
            // coroutine ends at once without waiting.
            if (Instance != null && !Instance.m_interface.Active && !Instance.ms_starting)
            {
                // The flag is set before calling the backend, so a Started callback that runs
                // during that call still leaves it cleared.
                Instance.ms_starting = true;
                IStoreTask task = Instance.m_interface.Start(Started);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
                // Polls once per frame and keeps going until Started runs.
                while (Instance.ms_starting)
                {
                    yield return null;
                }
            }
            yield break;
        }

        /// <summary>
        /// Stops any internal threads currently being managed by NativeStore.
        /// </summary>
        public static void Stop()
        {
            Catalog.LogStatus("NativeStore::Stop");
            if (Instance != null)
            {
                // Only an active backend is told to stop, but OnStop always runs, tearing down the
                // processor and the singleton.
                if (Instance.m_interface.Active)
                {
                    Instance.m_interface.Stop();
                }
                OnStop();
            }
        }

        public static void OnResume()
        {
            Catalog.LogStatus("NativeStore::OnResume");
            // Same guard as Start, but this returns at once; completion shows only through Resumed
            // clearing the flag.
            if (Instance != null && !Instance.m_interface.Active && !Instance.ms_starting)
            {
                Instance.ms_starting = true;
                IStoreTask task = Instance.m_interface.OnResume(Resumed);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
            }
        }

        /// <summary>
        /// Functionality before execution stops.
        /// </summary>
        public static void OnPause()
        {
            Catalog.LogStatus("NativeStore::OnPause");
            if (Instance != null)
            {
                // Forwards the pause without touching the flag or the processor.
                Instance.m_interface.OnPause();
            }
        }

        /// <summary>
        /// Gets the catalog from the native store service associated with the identifiers in the input array.
        /// </summary>
        /// <param name="a_skuList"></param>
        public static void GetCatalog(string[] a_skuList, CatalogCallback a_callback)
        {
            // a_skuList must not be null, because string.Join runs here before any other check.
            Catalog.LogStatus("NativeStore::GetCatalog skus-" + string.Join(", ", a_skuList));
            if (Instance != null)
            {
                // The callback goes to the backend; NativeStore never calls it itself.
                IStoreTask task = Instance.m_interface.GetCatalog(a_skuList, a_callback);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
            }
        }

        public static void GetPendingPurchases(PurchaseCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::GetPendingPurchases");
            if (Instance != null)
            {
                IStoreTask task = Instance.m_interface.GetPendingPurchases(a_callback);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
            }
        }

        /// <summary>
        /// Initiates the purchase process, locally and with the server.
        /// </summary>
        /// <param name="a_sku"></param>
        /// <param name="a_type"></param>
        /// <param name="a_callback"></param>
        public static void InitiatePurchase(string a_sku, string a_type, PurchaseCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::InitiatePurchase");
            if (Instance != null)
            {
                IStoreTask task = Instance.m_interface.InitiatePurchase(a_sku, a_type, a_callback);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
            }
        }

        /// <summary>
        /// Maps to the backend's FulfillPurchase with the purchase token.
        /// </summary>
        public static void FinalizePurchase(string a_token, FulfillmentCallback a_callback)
        {
            Catalog.LogStatus("NativeStore::FinalizePurchase");
            if (Instance != null)
            {
                IStoreTask task = Instance.m_interface.FulfillPurchase(a_token, a_callback);
                if (!Instance.ms_TaskProcessor.IsActive)
                {
                    Instance.ms_TaskProcessor.Start();
                }
                Instance.ms_TaskProcessor.AddTask(new StoreTask(task));
            }
        }

        private static void OnStop()
        {
            Catalog.LogStatus("NativeStore::OnStop");
            Singleton<NativeStore>.OnApplicationQuit();
            // The processor is stopped through Instance before DestroyInstance, while the instance
            // can still be reached.
            Instance.ms_TaskProcessor.Stop();
            Singleton<NativeStore>.DestroyInstance(Instance);
        }
    }
}
