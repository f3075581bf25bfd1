/**
 * @addtogroup ImageSdkCs
 * @{
 * @file
 * @brief Holds a piece of code that is called when the scope is left.
 * @}
 */

using System;


namespace GARTARO.ImageSdk
{
    /**
     * @addtogroup ImageSdkCs
     * @{
     */

    /// <summary>
    /// The ScopedCleanup class holds a Action for cleaning, that is called when this object is disposed.
    /// </summary>
    /// <threadsafety>reentrant and safe</threadsafety>
    internal class ScopedCleanup : IDisposable
    {
        private bool disposedValue = false; // To detect redundant calls
        private Action mCleanFunc;

        /// <summary>
        /// The ScopedCleanup class holds a Action for cleaning, that is called when this object is disposed.
        /// </summary>
        /// <param name="cleanupFunction">The action that should be called when this object is disposed.</param>
        internal ScopedCleanup(Action cleanupFunction)
        {
            mCleanFunc = cleanupFunction;
        }

        /// <summary>
        /// The disposing flag is ignored, so the same action runs whether Dispose or the finalizer
        /// gets here. On the finalizer path it runs on the finalizer thread.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag is set before the action runs. If the action throws, neither a later
                // Dispose call nor the finalizer runs it again.
                disposedValue = true;
                mCleanFunc();
            }
        }

        ~ScopedCleanup()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // After an explicit Dispose the finalizer is skipped, so the action never runs a
            // second time from the finalizer thread.
            GC.SuppressFinalize(this);
        }
    }

    /** @} */
}
