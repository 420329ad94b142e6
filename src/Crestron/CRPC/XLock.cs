/*
 * Keeps an XLockObject locked for the lifetime of a using block: the constructor locks it and
 * Dispose unlocks it.
 */
namespace Crestron.CRPC
{
	/// <summary>
	/// Represents a lock object that may only be locked one time.
	/// </summary>
	public class XLock : System.IDisposable
	{
		private bool _isLocked;
		private readonly XLockObject _syncObj;

		/// <summary>
		/// Creates the lock object and acquires the lock
		/// </summary>
		/// <param name="syncObj">The object to lock</param>
		public XLock(XLockObject syncObj)
		{
			_syncObj = syncObj;
			_syncObj.Lock();
			_isLocked = true;
		}

		/// <summary>
		/// Releases the lock if it is still held
		/// </summary>
		public void Dispose()
		{
			// The flag makes a second Dispose a no-op, so Unlock is never called twice.
			if (_isLocked) {
				_syncObj.Unlock();
				_isLocked = false;
			}
		}
	}
}
