// Stand-in for the active-object library Ixvera.IFace.AO: a lock that guards the object's data and a thread of its own
// that runs the scheduled actions one after another.
using System;
using System.Collections.Concurrent;
using System.Threading;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.AO
{
    /// <summary>
    /// An object with a lock of its own and a thread of its own.
    /// </summary>
    public interface IActiveObject
    {
        /// <summary>Takes the object's lock until the returned lock is disposed.</summary>
        IActiveLock Lock();

        /// <summary>Puts data under the object's lock.</summary>
        Outer<T> CreateOuter<T>(T data);

        /// <summary>Runs the action later on the object's thread.</summary>
        void Schedule(Action action);
    }

    /// <summary>
    /// A held lock of an active object.
    /// </summary>
    public interface IActiveLock : IDisposable
    {
    }

    /// <summary>
    /// Data that is handed out only under its active object's lock.
    /// </summary>
    public sealed class Outer<T>
    {
        private readonly ActiveObject mOwner;
        private readonly T mData;

        internal Outer(ActiveObject owner, T data)
        {
            mOwner = owner;
            mData = data;
        }

        /// <summary>Gets the data; the lock must be a held lock of the same active object.</summary>
        public T Get(IActiveLock heldLock)
        {
            Dus.Assert(heldLock is ActiveObject.ActiveLock l && l.IsHeldOn(mOwner), "Data is accessed without its active object's lock");
            return mData;
        }
    }

    /// <summary>
    /// Creates active objects.
    /// </summary>
    public static class ActiveObjectFactory
    {
        /// <summary>Creates an active object with a thread of its own.</summary>
        public static IActiveObject CreateActiveObject()
        {
            return new ActiveObject();
        }
    }

    internal sealed class ActiveObject : IActiveObject
    {
        private readonly object mLock = new object();
        private readonly BlockingCollection<Action> mActions = new BlockingCollection<Action>();

        internal ActiveObject()
        {
            var thread = new Thread(() =>
            {
                foreach (Action action in mActions.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public IActiveLock Lock()
        {
            Monitor.Enter(mLock);
            return new ActiveLock(this);
        }

        public Outer<T> CreateOuter<T>(T data)
        {
            return new Outer<T>(this, data);
        }

        public void Schedule(Action action)
        {
            mActions.Add(action);
        }

        internal sealed class ActiveLock : IActiveLock
        {
            private ActiveObject mOwner;

            internal ActiveLock(ActiveObject owner)
            {
                mOwner = owner;
            }

            internal bool IsHeldOn(ActiveObject owner)
            {
                return mOwner == owner && Monitor.IsEntered(owner.mLock);
            }

            public void Dispose()
            {
                if (mOwner != null)
                {
                    Monitor.Exit(mOwner.mLock);
                    mOwner = null;
                }
            }
        }
    }
}
