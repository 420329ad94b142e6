/*
 * Wraps a Mutex so that Lock and Unlock bracket a critical section. The mutex is owned by the
 * thread that locked it: Unlock must run on that same thread, and nested Lock calls from it need
 * the same number of Unlock calls.
 */
using System.Threading;

namespace Crestron.CRPC
{
    /// <summary>
    /// This class serves as a class level mutex. It wraps the Mutex class
    /// in the System.Threading namespace.
    /// </summary>
    public class XLockObject
    {
        Mutex _syncObject = new Mutex();

        /// <summary>
        /// Lock the mutex
        /// </summary>
        public void Lock()
        {            
            _syncObject.WaitOne();
        }

        /// <summary>
        /// Unlock the mutex
        /// </summary>
        public void Unlock()
        {
            _syncObject.ReleaseMutex();
        }
    }
}
