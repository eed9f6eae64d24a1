// Stand-in for the host's library Ixvera.IFace.AO (the maker's, served by no registry): an active
// object whose one background worker thread runs the scheduled actions one at a time, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Ixvera.IFace.AO
{
    public interface IActiveObject
    {
        bool IsScheduled { get; }

        void Schedule( Action action );

        Inner<T> CreateInner<T>( T value );
    }

    /// <summary>
    /// Data owned by an active object.
    /// </summary>
    public class Inner<T>
    {
        internal Inner( T value )
        {
            Value = value;
        }

        public T Value { get; }
    }

    public static class ActiveObjectFactory
    {
        public static IActiveObject CreateActiveObject()
        {
            return new ActiveObject();
        }
    }

    internal class ActiveObject : IActiveObject
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread                     worker;

        internal ActiveObject()
        {
            worker = new Thread( Run ) { IsBackground = true };
            worker.Start();
        }

        /// <summary>
        /// True only on the worker thread.
        /// </summary>
        public bool IsScheduled { get { return Thread.CurrentThread == worker; } }

        public void Schedule( Action action )
        {
            queue.Add( action );
        }

        public Inner<T> CreateInner<T>( T value )
        {
            return new Inner<T>( value );
        }

        private void Run()
        {
            foreach ( Action action in queue.GetConsumingEnumerable() )
            {
                try
                {
                    action();
                }
                catch ( Exception exception )
                {
                    Console.Error.WriteLine( exception );
                }
            }
        }
    }
}
