using System;

namespace Utils {
   /// <summary>
   /// Base class that runs OnDispose at most once, from either Dispose or the finalizer.
   /// </summary>
   public abstract class ADisposable : IDisposable {

      /// <summary>
      /// systemDisposing is true from Dispose and false from the finalizer, where other managed
      /// objects may already be finalized.
      /// </summary>
      protected abstract void OnDispose(bool systemDisposing);

      ~ADisposable() {
         if (!Disposed)
            DoDispose(false);
      }

      private bool Disposed;

      private void DoDispose(bool systemDisposing) {
         try {
            if (!Disposed) {
               // The flag is set before OnDispose, so a throwing OnDispose is never retried.
               Disposed = true;
               OnDispose(systemDisposing);
            }
         } catch {
            // It is too late to do anything about errors here
            // because this is in the finalizer or Dispose call
         }
      }

      public void Dispose() {
         DoDispose(true);
         // After an explicit Dispose the finalizer has nothing left to do.
         GC.SuppressFinalize(this);
      }
   }
   
}
