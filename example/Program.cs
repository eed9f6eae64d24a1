// The host's part, for the example: loads the module, drives its phases and plays the print client
// that prints one set of N sheets (N from the first argument, 3 when none).
using System;
using System.Threading;
using Ixvera.Dvcprx.PrintServer;
using Ixvera.IFace.PrintI;

internal class Program : IPrintDeviceClient
{
    /// <summary>
    /// A ManualResetEvent stays set once Ejected fires, so the wait in Main succeeds even if the
    /// ejection came before it.
    /// </summary>
    private static readonly ManualResetEvent ejected = new ManualResetEvent( false );

    private static int Main( string[] args )
    {
        // int.Parse throws on a non-numeric argument; zero or a negative count skips the sheet
        // loop.
        int    sheets = args.Length > 0 ? int.Parse( args[ 0 ] ) : 3;
        Module module = new Module();

        Console.WriteLine( "Host: loaded module " + module.Name );
        module.Run( Module.Phase.Init );
        module.Run( Module.Phase.Register );

        // Read only after Register, because PrintDeviceConnector.Server stays null until a server
        // registers itself, and RegisterClient would then throw a NullReferenceException.
        IPrintDevice       server = PrintDeviceConnector.Server;
        IPrintDeviceClient client = new Program();
        IPrinter           printer = server.RegisterClient( client );

        module.Run( Module.Phase.Start );

        ISet set = printer.OpenSet( new Monitor( "set" ), new SetAttributes() );
        for ( int number = 1; number <= sheets; number++ )
        {
            ISheet sheet = set.OpenSheet( new Monitor( "sheet " + number ),
                                          new SheetAttributes(),
                                          new MediaAttributes()
                                        );
            sheet.AddFrontSide( new PageAttributes() );
            // Only the final sheet is marked last; with 3 sheets the calls pass false, false,
            // true.
            sheet.Close( number == sheets );
        }
        // The default StackEject is 0, since the enum declares no members.
        set.Close( new Monitor( "set" ), SetDelimiter.SetDelimiterFinished, default );

        // On timeout the host exits with 1 without unregistering the client or terminating the
        // module.
        if ( ! ejected.WaitOne( 10000 ) )
        {
            Console.WriteLine( "Host: the set was not ejected" );
            return 1;
        }
        // The client is unregistered before Terminate, while the server is still registered.
        server.UnregisterClient( client );
        module.Run( Module.Phase.Terminate );
        return 0;
    }

    public void Connected()           { Console.WriteLine( "Client: Connected" ); }
    public void ObstructionResolved() { Console.WriteLine( "Client: ObstructionResolved" ); }
    public void ProcessingStarted()   { Console.WriteLine( "Client: ProcessingStarted" ); }
    public void ProcessingSuspended() { Console.WriteLine( "Client: ProcessingSuspended" ); }

    private class Monitor : IProgressMonitor
    {
        private readonly string name;

        internal Monitor( string name )
        {
            this.name = name;
        }

        public void Completed( CompleteResult result )
        {
            Console.WriteLine( "Monitor: " + name + " Completed" );
        }

        public void Ejected( CompleteResult result )
        {
            Console.WriteLine( "Monitor: " + name + " Ejected" );
            // Wakes Main from its wait on ejected.
            ejected.Set();
        }
    }
}
