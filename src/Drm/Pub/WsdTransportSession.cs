/*
 * Wraps a native stream handle, opened from a URL or path through RsstpInterop, for positioned
 * reads and entry data retrieval. Create is the only way to construct a session, and each method
 * passes that handle to the interop calls. Dispose or the finalizer closes it once, guarded by a
 * flag.
 */
using System;
using System.ComponentModel;

namespace GarteRia.Drm.Pub
{
    //! transport interfaces
    //! ---------------------------------------------------------------- 
    public class WsdTransportSession : IDisposable
    {
        public int ReadAt(long position, byte[] buffer, int offset, int count)
        {
            return RsstpInterop.Stream_ReadAt(
                this.handle, position, buffer, offset, count);
        }
        public int GetData(int entry, byte[] data, int count, int capacity) 
        {
            int rlen = RsstpInterop.Stream_GetData(
                this.handle, entry, data, count, capacity);

            // A zero length is treated as failure, and the parameterless Win32Exception carries
            // the last Win32 error code.
            if (rlen == 0)
            {
                throw new Win32Exception();
            }

            return rlen;
        }

        //! factories
        //! ---------------------------------------------------------------- 
        public static WsdTransportSession Create(string urlOrPath)
        {
            IntPtr handle = RsstpInterop.Stream_Open(urlOrPath);

            if (IntPtr.Zero == handle)
            {
                throw new Win32Exception();
            }

            return new WsdTransportSession(handle);
        }

        //! members
        //! ---------------------------------------------------------------- 
        private readonly IntPtr handle;

        public IntPtr Handle => this.handle;

        //! construction
        //! ----------------------------------------------------------------
        private WsdTransportSession(IntPtr handle)
        {
            this.handle = handle;
        }

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // Runs for both explicit disposal and finalization because the handle is
                // unmanaged, and the flag makes repeat calls no-ops.
                RsstpInterop.Stream_Close(this.handle);

                this.disposedValue = true;
            }
        }

        ~WsdTransportSession()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Skips the finalizer after explicit disposal, since the handle is already closed.
            GC.SuppressFinalize(this);
        }
    }
}
