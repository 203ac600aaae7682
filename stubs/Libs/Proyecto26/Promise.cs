// Stands in for RSG.Promise (the promises Proyecto26's RestClient returns): IPromise<T>.Then and IPromise.Catch.
// A rejection passes through Then to the next Catch; an exception thrown by a handler rejects the promise it returned.
using System;
using System.Collections.Generic;

namespace RSG
{
    public interface IPromise
    {
        IPromise Catch(Action<Exception> onRejected);
    }

    public interface IPromise<PromisedT>
    {
        IPromise Then(Action<PromisedT> onResolved);
    }

    public enum PromiseState
    {
        Pending,
        Rejected,
        Resolved
    }

    public class Promise<PromisedT> : IPromise<PromisedT>
    {
        readonly List<Action> handlers = new List<Action>();
        PromisedT value;
        internal Exception error;

        public PromiseState CurState { get; private set; }

        public void Resolve(PromisedT value)
        {
            this.value = value;
            Settle(PromiseState.Resolved);
        }

        public void Reject(Exception ex)
        {
            // A rejection that no Catch handles is dropped silently here, where RSG raises
            // Promise.UnhandledException for it.
            error = ex;
            Settle(PromiseState.Rejected);
        }

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var result = new Promise();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Rejected)
                {
                    result.Reject(error);
                    return;
                }
                try
                {
                    onResolved(value);
                    result.Resolve();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            });
            return result;
        }

        internal void OnSettled(Action handler)
        {
            if (CurState == PromiseState.Pending)
                handlers.Add(handler);
            else
                handler();
        }

        void Settle(PromiseState state)
        {
            // Settling a promise twice throws InvalidOperationException here; RSG throws its own
            // PromiseStateException.
            if (CurState != PromiseState.Pending)
                throw new InvalidOperationException("The promise is already " + CurState);
            CurState = state;
            foreach (var handler in handlers)
            {
                handler();
            }
            handlers.Clear();
        }
    }

    public class Promise : Promise<object>, IPromise
    {
        public void Resolve()
        {
            Resolve(null);
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var result = new Promise();
            OnSettled(() =>
            {
                if (CurState == PromiseState.Resolved)
                {
                    result.Resolve();
                    return;
                }
                try
                {
                    onRejected(error);
                    result.Resolve();
                }
                catch (Exception ex)
                {
                    result.Reject(ex);
                }
            });
            return result;
        }
    }
}
