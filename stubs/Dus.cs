// Stand-in for the host's library Ixvera.Proglibs.Dus (the maker's, served by no registry):
// only the members that the module calls.
using System;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Assert( bool condition )
        {
            if ( ! condition )
            {
                throw new InvalidOperationException( "Assertion failed" );
            }
        }

        public static void Trace2( string text )
        {
            Console.WriteLine( text );
        }
    }
}
