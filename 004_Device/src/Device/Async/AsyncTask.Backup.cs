using System;
using System.Collections.Generic;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The returned bool is the task's success; DoWork passes it back unchanged.
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object userState);

    public delegate bool AsyncTaskFunc(AsyncTask task);

    /// <summary>Called when a task's work ends after the task was cancelled.</summary>
    public delegate void AsyncTaskCancelCallback(AsyncTask task, object userState);

    /// <summary>Completion of a task that saved one item; the args are SyncItemCompletedEventArgs.</summary>
    public delegate void SyncItemCompletedHandler(object sender, SyncCompletedEventArgs e);

    public enum ExpectTaskState
    {
        /// <summary>Return at once; the task runs on a worker thread.</summary>
        Async,
        /// <summary>Return when the task has ended.</summary>
        Completed
    }

    /// <summary>What a running task offers the code it runs (connect steps, child tasks).</summary>
    public interface IAsyncTaskExecution
    {
        bool IsCancelled { get; }
        void OnStepChanging(string step, TaskStep kind);
        bool ExecuteTask(IAsyncTask task);
    }

    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        public SyncItemCompletedEventArgs(SyncCompletedEventArgs e, IDataItem item)
            : base(e.Result, e.ErrorCode, e.ErrorText, e.UserState)
        {
            Item = item;
        }

        public IDataItem Item { get; private set; }
    }

    public partial class AsyncTask : IAsyncTaskExecution
    {
        private AsyncTaskWorkCallback work;
        private AsyncTaskCancelCallback cancelCallback;

        /// <summary>A task whose work is the callback; cancelled is called when the work ends cancelled.</summary>
        public AsyncTask(AsyncTaskWorkCallback work, AsyncTaskCancelCallback cancelled, SyncCompletedHandler completed, object userState)
            : this(completed, userState)
        {
            this.work = work;
            this.cancelCallback = cancelled;
        }

        /// <summary>A task (not started) that runs func.</summary>
        public static AsyncTask NewTask(string name, AsyncTaskFunc func, SyncCompletedHandler completed, object userState)
        {
            // The state argument is ignored, so func sees only the task; the name is logged only
            // when it is non-empty.
            return new AsyncTask(delegate (AsyncTask task, object state)
            {
                if (!string.IsNullOrEmpty(name))
                    Loger.WriteLine("Task " + name, LogLevel.Debug);
                return func(task);
            }, null, completed, userState);
        }

        /// <summary>
        /// Async returns right after Start; Completed goes through WaitDone instead. Either way the
        /// same task is returned so callers can keep a handle on it.
        /// </summary>
        public IAsyncTask Start(ExpectTaskState state)
        {
            if (state == ExpectTaskState.Async)
                Start();
            else
                WaitDone();
            return this;
        }

        public void OnStepChanging(string step, TaskStep kind)
        {
            Loger.WriteLine(string.Format("Step {0} ({1})", step, kind), LogLevel.Debug);
            // A Finised step reports progress 100, whatever progress was reported before.
            if (kind == TaskStep.Finised)
                OnProgress(100);
        }

        private bool DoWork(object userstate)
        {
            // A task built without a work callback counts as a success.
            if (work == null)
                return true;
            bool ok = work(this, userstate);
            // The cancel callback runs after the work returns and only if the task is cancelled by
            // then. The work's own result is still returned.
            if (IsCancelled && cancelCallback != null)
                cancelCallback(this, userstate);
            return ok;
        }
    }

    /// <summary>A task that is over when made: its result is given and its handler has run.</summary>
    public class DummyAsyncTask : AsyncTask
    {
        private readonly bool success;

        public DummyAsyncTask(bool success, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.success = success;
            // RunInline runs in the constructor, so the completed handler has already fired before
            // the caller gets the object back.
            RunInline();
        }

        /// <summary>
        /// Adapts an item handler by wrapping each args in SyncItemCompletedEventArgs with item. A
        /// null handler stays null.
        /// </summary>
        public DummyAsyncTask(bool success, SyncItemCompletedHandler completed, object userState, IDataItem item = null)
            : this(success, completed == null ? null : (SyncCompletedHandler)((s, e) => completed(s, new SyncItemCompletedEventArgs(e, item))), userState)
        {
        }

        protected override bool OnWork(object userstate)
        {
            return success;
        }
    }

    /// <summary>Runs its children one after another; it succeeds when all do.</summary>
    public class MultiAsyncTask : AsyncTask
    {
        private readonly List<IAsyncTask> tasks = new List<IAsyncTask>();

        public MultiAsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        /// <summary>inner is raised before completed.</summary>
        public MultiAsyncTask(SyncCompletedHandler inner, SyncCompletedHandler completed, AsyncTaskCancelCallback cancelled, object userState)
            : base(null, cancelled, inner + completed, userState)
        {
        }

        public void Add(IAsyncTask task)
        {
            // The lock keeps Add from racing with the snapshot taken in OnWork.
            lock (tasks)
                tasks.Add(task);
        }

        protected override bool OnWork(object userstate)
        {
            IAsyncTask[] children;
            // A copy is run, so children added while the task runs wait for a later run.
            lock (tasks)
                children = tasks.ToArray();
            StepCount = children.Length;
            foreach (IAsyncTask child in children)
            {
                // The first failing child ends the run: the rest are skipped and the step is not
                // counted.
                if (!ExecuteTask(child))
                    return false;
                IncStep();
            }
            // The base work runs only after every child has succeeded.
            return base.OnWork(userstate);
        }
    }

    /// <summary>A task that saves one item: completed, then the item's handler, are raised at its end.</summary>
    public class SyncItemAsyncTask : AsyncTask
    {
        public SyncItemAsyncTask(AsyncTaskWorkCallback work, AsyncTaskCancelCallback cancelled, SyncCompletedHandler completed, object userState,
            SyncItemCompletedHandler itemCompleted, IDataItem item)
            : base(work, cancelled, Chain(completed, itemCompleted, item), userState)
        {
        }

        private static SyncCompletedHandler Chain(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, IDataItem item)
        {
            // The same e goes to completed first, then to itemCompleted with item attached.
            return delegate (object sender, SyncCompletedEventArgs e)
            {
                if (completed != null)
                    completed(sender, e);
                if (itemCompleted != null)
                    itemCompleted(sender, new SyncItemCompletedEventArgs(e, item));
            };
        }
    }
}
