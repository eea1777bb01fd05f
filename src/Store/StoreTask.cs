/*
 * Runs an IStoreTask as a BackgroundTask: PreProcess hands it a wait handle, Process runs Execute
 * and blocks until the task signals, and Complete invokes its callback.
 */
using System.Collections;
using System.Threading;

namespace Store
{
    internal class StoreTask : BackgroundTask
    {
        private IStoreTask m_listener;
        /// <summary>
        /// Manual reset keeps the handle signaled, so a signal set during Execute is still seen by
        /// WaitOne.
        /// </summary>
        private EventWaitHandle m_finished = new EventWaitHandle(false, EventResetMode.ManualReset);

        public StoreTask(IStoreTask a_listener)
        {
            m_listener = a_listener;
        }

        public override void PreProcess()
        {
            m_listener.Start(m_finished);
        }

        public override void Process()
        {
            m_listener.Execute();
            m_finished.WaitOne();
            Platform.Logging.Logger.LogStatus("StoreTask", m_listener.GetType().Name + " Finished Processing");
        }

        public override IEnumerator Complete()
        {
            m_listener.Callback();
            yield break;
        }
    }
}
