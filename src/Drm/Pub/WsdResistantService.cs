/*
 * Exposes the native service reference count through static AddRef and Release, and wraps one
 * AddRef/Release pair in a disposable so that a using block keeps the service referenced for its
 * scope.
 */
namespace GarteRia.Drm.Pub
{
    public class WsdResistantService
    {
        public static int Release()
        {
            return RsstpInterop.ResistantService_Release();
        }

        public static int AddRef()
        {
            return RsstpInterop.ResistantService_AddRef();
        }

        public class AutoQuit : System.IDisposable
        {
            public AutoQuit()
            {
                AddRef();
            }

            #region IDisposable Members

            /// <summary>
            /// Ensures the reference taken in the constructor is released exactly once, however
            /// many times Dispose is called.
            /// </summary>
            private bool disposedValue;

            protected virtual void Dispose(bool disposing)
            {
                if (!this.disposedValue)
                {
                    Release();

                    this.disposedValue = true;
                }
            }

            /// <summary>
            /// If Dispose is never called, Release still runs, but on the finalizer thread at an
            /// unpredictable time.
            /// </summary>
            ~AutoQuit()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                System.GC.SuppressFinalize(this);
            }

            #endregion
        }
    }
}
