/*
 * A store job with start, execute and callback steps; Start takes an EventWaitHandle.
 */
using System.Threading;

namespace Store
{
    internal interface IStoreTask
    {
        void Start(EventWaitHandle a_finished);

        void Execute();

        void Callback();
    }
}
