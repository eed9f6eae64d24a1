/*
 * Represents one sheet of a set, created on the worker and added to its set's sheet list while the
 * caller waits. Closing a sheet marks it printable and asks State.PrintAllClosed to print with one
 * closed sheet held back. Printing or revoking completes the sheet's monitor and takes the sheet
 * out of the set. The monitor field also acts as the registered flag: Unregister clears it, so a
 * repeated Print, Revoke or Unregister neither completes nor removes anything again.
 */
using System;
using System.Threading;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    internal class Sheet : ISheet
    {
        private IProgressMonitor monitor;
            private Set              set;
        internal bool            closed;

        internal Sheet( Set set, IProgressMonitor monitor,
                    SheetAttributes attributes, MediaAttributes media
                )
        {
            using ManualResetEvent waiter = new ManualResetEvent( false );
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    // The fields are assigned on the worker before Register reads set, and the
                    // constructor returns only after the sheet is in the list.
                    this.set     = set;
                    this.monitor = monitor;

                    Register();
                    waiter.Set();
                }
            );
            waiter.WaitOne();
        }

        private void Register()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );
            set.sheets.Add( this );
        }
        
        internal void Unregister()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            if ( monitor != null )
            {
                set.sheets.Remove( this );
                monitor = null;
            }
        }


        public void AddBackSide( PageAttributes attributes )
        {
        }


        public void AddFrontSide( PageAttributes attributes )
        {
        }


        public void Close( Boolean last )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    closed = true;
                    // With buffer true the limit is one less than the closed count; for example,
                    // three closed sheets give a limit of two, so the earliest two print and the
                    // third waits.
                    State.Get.PrintAllClosed( true );
                }
            );

        }


        public void Print()
        {
            // Expects the worker thread, where PrintAllClosed calls it.
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            if ( monitor != null )
            {
                monitor.Completed( new CompleteResult() );
            }
            Unregister();
        }


        internal void Revoke()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            if ( monitor != null )
            {
                monitor.Completed( new CompleteResult() );
                Unregister();
            }
        }
    }
}
