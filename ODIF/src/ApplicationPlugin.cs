using System;

namespace ODIF
{
    /// <summary>
    /// Plugin with no devices. Dispose only sets the flag, so cleanup belongs in an override of
    /// Dispose(bool).
    /// </summary>
    public class ApplicationPlugin : MarshalByRefObject,IMPlugin, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

    }
}
