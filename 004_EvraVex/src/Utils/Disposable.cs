/*
 * Base class that runs a subclass's OnDispose at most once, either from Dispose with true or from
 * the finalizer with false.
 */
using System;

namespace EvraVex.Utils
{
    public abstract class Disposable : IDisposable
    {
        bool Disposed;

        protected abstract void OnDispose(bool systemDisposing);

        ~Disposable()
        {
            if (!Disposed)
                DoDispose(false);
        }

        void DoDispose(bool systemDisposing)
        {
            try
            {
                if (!Disposed)
                {
                    // Set before OnDispose runs, so an exception there, which is swallowed below,
                    // still blocks a second attempt.
                    Disposed = true;
                    OnDispose(systemDisposing);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            DoDispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
