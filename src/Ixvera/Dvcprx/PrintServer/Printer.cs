/*
 * Answers printer-level requests from the device client. Cancel-last-set, pause and cancel-all
 * each run State.PrintAllClosed(false) on the worker and then report completion, so every closed
 * sheet is printed and every finished set ejected rather than dropped. RevokeAll instead completes
 * every open sheet without printing. Resume and ClearOutput complete at once on the caller's
 * thread, and the remaining notifications do nothing.
 */
using System.Collections.Generic;
using Ixvera.IFace.AO;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    internal class Printer : IPrinter
    {
        public void CancelLastSet
        (
            IProgressMonitor monitor,
            bool             jobDeleted
        )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    // With buffer false no closed sheet is held back, so the flush goes as far as
                    // the first unclosed sheet or unclosed set.
                    State.Get.PrintAllClosed( false );

                    monitor.Completed( new CompleteResult() );
                }
            );
        }

        public void ClearOutput( string location, IProgressMonitor monitor )
        {
            monitor.Completed( new CompleteResult() );
        }


        public void ConfirmConnected()
        {
        }


        public void ConfirmDisconnected()
        {
        }


        public void HoldOnCopySetRequested()
        {
        }


        /// <summary>
        /// Set's constructor blocks the caller until the worker has added the set to
        /// State.Inner.Sets, then completes the monitor.
        /// </summary>
        public ISet OpenSet( IProgressMonitor monitor, SetAttributes attributes )
        {
            return new Set( monitor, attributes );
        }


        public void Pause
        (
            IProgressMonitor monitor,
            bool             cleanupQueue,
            PauseReason      pauseReason
        )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    State.Get.PrintAllClosed( false );

                    monitor.Completed( new CompleteResult() );
                }
            );
        }


        public void Resume( IProgressMonitor monitor, PauseReason pauseReason )
        {
            monitor.Completed( new CompleteResult() );
        }


        public void RevokeAll( IProgressMonitor monitor )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    State.Inner inner = State.Get.InnerData;
                    // The count is taken first so that the client is told processing is suspended
                    // only if at least one set existed; revoking leaves the sets in the list.
                    int     numberOfSets = inner.Sets.Count;

                    // Set.Revoke completes and unregisters each sheet that still holds a monitor.
                    inner.Sets.ForEach( set => set.Revoke() );

                    if ( numberOfSets > 0 )
                    {
                        inner.DeviceClient.ProcessingSuspended();
                    }

                    monitor.Completed( new CompleteResult() );
                }
            );
        }


        public void CancelAll( IProgressMonitor monitor )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    State.Get.PrintAllClosed( false );

                    monitor.Completed( new CompleteResult() );
                }
            );
        }

        public void ForceCloseEngineJobRequested()
        {
        }
    }
}
