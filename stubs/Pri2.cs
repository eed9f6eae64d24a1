// Stand-in for the host's library Ixvera.IFace.Pri2 (the maker's, served by no registry): the base
// of a module that the host loads, with the host's side reduced to running one phase at a time.
using System;
using System.Threading;

namespace Ixvera.IFace.Pri2
{
    public abstract class Module
    {
        public enum Phase { Init, Register, Start, Terminate }

        private readonly AutoResetEvent confirmed = new AutoResetEvent( false );

        protected Module( string name )
        {
            Name = name;
        }

        /// <summary>
        /// The name under which the module identifies itself to the host.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Runs one phase and waits until the module confirms it.
        /// </summary>
        public void Run( Phase phase )
        {
            Action[] phases = { Init, Register, Start, Terminate };

            phases[ ( int ) phase ]();
            if ( ! confirmed.WaitOne( 10000 ) )
            {
                throw new TimeoutException( Name + " did not confirm " + phase );
            }
        }

        protected abstract void Init();

        protected abstract void Register();

        protected abstract void Start();

        protected abstract void Terminate();

        protected void ConfirmInit()
        {
            confirmed.Set();
        }

        protected void ConfirmRegister()
        {
            confirmed.Set();
        }

        protected void ConfirmStart()
        {
            confirmed.Set();
        }

        protected void ConfirmTerminate()
        {
            confirmed.Set();
        }
    }
}
