/*
 * Holds the module's shared state: a worker that runs scheduled actions, and the Inner data
 * (device client, suspend client, printer and open sets) reached through it. Other classes reach
 * the state through the static Get, which Module sets at Init and clears at Terminate.
 * PrintAllClosed is where sheets are printed and sets ejected, walking sets and sheets in opening
 * order. DelayedSchedule queues an action on the worker after a timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.AO;
using Ixvera.IFace.PrintI;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.PrintServer
{
    internal class State
    {
        internal static State Get;

        internal IActiveObject ActiveObject { get; private set; }

        internal Inner InnerData  { get { return inner.Value; } }

        private Inner<Inner> inner;

        internal class Inner
        {
            internal IPrintDeviceClient   DeviceClient;
            internal IPrinterSuspendClient SuspendClient;
            internal Printer          Printer;
            internal List<Set>        Sets = new List<Set>();
        }

        internal State()
        {
            ActiveObject = ActiveObjectFactory.CreateActiveObject();
  
            inner = ActiveObject.CreateInner( new Inner() ); 
        }


        internal void PrintAllClosed( bool buffer )
        {
            Dus.Assert( ActiveObject.IsScheduled );

            // The count includes closed sheets that sit behind an open sheet or an unclosed set,
            // which the loop below never reaches.
            int printableSheets = InnerData.Sets.SelectMany( set => set.sheets )
                                                .Where( sheet => sheet.closed )
                                                .Count();

            Dus.Trace2(String.Format("Closed sheets: {0}", printableSheets));

            int maxSheets = printableSheets;

            // Leave one sheet for Buffered rear side
            if ( buffer )
            {
                maxSheets--;
            }

            // Copies are iterated because Sheet.Print removes sheets from their set and Set.Eject
            // removes the set from Sets.
            foreach( Set set in InnerData.Sets.ToList() )
            {
                foreach( Sheet sheet in set.sheets.ToList() )
                {
                    // For example, two closed sheets with buffer true give a limit of one: the
                    // first sheet prints, the loop returns before the second, and their set is not
                    // ejected.
                    if( maxSheets <= 0 )
                    {
                        return;
                    }

                    // Printing stops at the first open sheet, so sheets never print out of order.
                    if( ! sheet.closed )
                    {
                        return;
                    }

                    Dus.Trace2("Print sheet");
                    sheet.Print();
                    maxSheets--;
                }

                // A set is ejected only after all its sheets have printed and Close has stored its
                // monitor; an unclosed set stops the walk, so later sets wait.
                if( set.closeMonitor == null )
                {
                    return;
                }

                Dus.Trace2("Eject set");
                set.Eject();
            }
        }


        /// <summary>
        /// The action runs once on the worker after time milliseconds, unless the module has cleared
        /// the state by then, and the timer disposes itself after its one tick.
        /// </summary>
        internal void DelayedSchedule( int time, Action action )
        {
            System.Timers.Timer timer = new System.Timers.Timer( time );
            timer.AutoReset = false;
            timer.Elapsed += ( sender, args ) =>
            {
                Get?.ActiveObject.Schedule(
                    () =>
                    {
                        action.Invoke();
                    }
                );

                timer.Dispose();
            };
            timer.Start();
        }
    }
}
