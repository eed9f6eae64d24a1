/*
 * Represents one print set and its open sheets, kept in State.Inner.Sets on the worker. Creating a
 * set blocks until the worker has added it, and the first set in the list makes the client report
 * processing started, while removing the last reports processing suspended. Sheets join the sheets
 * list as they open and leave it when printed or revoked. Close stores the monitor that
 * State.PrintAllClosed treats as permission to eject, and Eject reports to that monitor and
 * unregisters the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    internal class Set : ISet
    {
        /// <summary>
        /// Null until Close runs; PrintAllClosed stops at the first set whose monitor is still
        /// null, so every later set waits behind it.
        /// </summary>
        internal IProgressMonitor        closeMonitor;
        /// <summary>
        /// Kept in opening order; PrintAllClosed prints from the front, and Sheet.Unregister
        /// removes entries.
        /// </summary>
        internal List<Sheet>              sheets = new List<Sheet>();

        internal Set( IProgressMonitor monitor, SetAttributes attributes )
        {
            using ManualResetEvent waiter = new ManualResetEvent( false );
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    Register();
                    waiter.Set();
                }
            );
            // Waiting here means that when Completed is reported, the set is already in Sets and,
            // if it was the first, the client has already heard ProcessingStarted.
            waiter.WaitOne();

            monitor.Completed( new CompleteResult() );
        }

        private void Register()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            State.Inner inner = State.Get.InnerData;

            inner.Sets.Add( this );
            // Only the step from zero to one set starts processing; opening a second set while the
            // first is still listed sends nothing.
            if ( inner.Sets.Count == 1 )
            {
                inner.DeviceClient.ProcessingStarted();
            }
        }


        private void Unregister()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            State.Inner inner = State.Get.InnerData;

            inner.Sets.Remove( this );
            // Only the step from one set to zero sends ProcessingSuspended.
            if ( inner.Sets.Count == 0 )
            {
                inner.DeviceClient.ProcessingSuspended();
            }
        }


        public void Cancel
        (
            IProgressMonitor monitor,
            bool             jobDeleted
        )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    // Revoke completes the open sheets but leaves the set registered and
                    // unejected.
                    Revoke();
                    monitor.Completed( new CompleteResult() );
                }
            );
        }


        public void ClearOutput( string location, IProgressMonitor monitor )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    monitor.Completed( new CompleteResult() );
                }
            );
        }


        public void Close
        (
            IProgressMonitor monitor,
            SetDelimiter     delimiter,
            StackEject       ejectStack
        )
        {
            State.Get.ActiveObject.Schedule
            (
                () =>
                {
                    // The monitor is stored for every delimiter, so any closed set can be ejected
                    // by a later flush; only a finished delimiter schedules a flush here.
                    closeMonitor = monitor;

                    if ( delimiter == SetDelimiter.SetDelimiterFinished )
                    {
                        // The flush runs one second later on the worker and first checks that the
                        // set is still listed, because an earlier flush may already have ejected
                        // and removed it.
                        State.Get.DelayedSchedule( 1000, () =>
                        {
                            Dus.Trace2("");

                            if ( State.Get.InnerData.Sets.Contains( this ) )
                            {
                                Dus.Trace2("");
                                // With buffer false even the sheet that Sheet.Close would hold
                                // back is printed.
                                State.Get.PrintAllClosed( false );
                            }
                        } );
                    }
                }
            );
        }


        public ISheet OpenSheet( IProgressMonitor monitor,
                                            SheetAttributes attributes,
                                            MediaAttributes media 
                                          )
        {
            return new Sheet( this, monitor, attributes, media );
        }


        public void UpdateSettings( SetAttributes attributes )
        {
        }

        internal void Eject()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );
            // Every sheet must have printed first, since each printed sheet removes itself from
            // the list.
            Dus.Assert( sheets.Count == 0 );

            closeMonitor.Ejected( new CompleteResult() );
            Unregister();
        }

        internal void Revoke()
        {
            Dus.Assert( State.Get.ActiveObject.IsScheduled );

            // A copy is iterated because each Sheet.Revoke removes the sheet from this list.
            sheets.ToList().ForEach( sheet => sheet.Revoke() );
        }
    }
}
