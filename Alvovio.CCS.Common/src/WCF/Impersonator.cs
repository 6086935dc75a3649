/*
 * Switches the current thread to the calling WCF client's Windows identity on construction and
 * reverts to the previous identity on Dispose, so client-identity work belongs inside a using
 * block.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;

namespace Alvovio.CCS.Common.WCF
{
    public class Impersonator : IDisposable
    {
        private bool disposed;
        private WindowsImpersonationContext windowsImpersonationContext;

        public Impersonator()
        {
            windowsImpersonationContext = null;

            // Throws when the caller has no Windows identity, so no impersonation starts and
            // nothing needs undoing.
            if (ServiceSecurityContext.Current.WindowsIdentity == null)
            {
                throw new InvalidOperationException(
                    "ServiceSecurityContext.WindowsIdentity is not initialized");
            }
            windowsImpersonationContext =
                ServiceSecurityContext.Current.WindowsIdentity
                    .Impersonate();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The previous identity is restored only through an explicit Dispose call; the
                // finalizer passes false and skips Undo.
                if (disposing)
                {
                    if (windowsImpersonationContext != null)
                        windowsImpersonationContext.Undo();
                }
            }
            disposed = true;
        }

        ~Impersonator()
        {
            Dispose(false);
        }
    }
}
