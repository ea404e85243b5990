using System;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    public enum SyncResult
    {
        Success,
        Failed,
        Cancelled
    }

    public enum TaskStep
    {
        DownloadiTunes,
        DecompressiTunes,
        Normal,
        Finised
    }

    public class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(SyncResult result, int errorCode, string errorText, object userState)
        {
            Result = result;
            ErrorCode = errorCode;
            ErrorText = errorText;
            UserState = userState;
        }

        public SyncResult Result { get; private set; }
        public int ErrorCode { get; private set; }
        public string ErrorText { get; private set; }
        public object UserState { get; private set; }
        public bool IsSuccessCompleted { get { return Result == SyncResult.Success; } }
    }

    public interface IAsyncTask
    {
        bool WaitDone();
        void Cancel();
        bool IsCancelled { get; }
        bool IsCompleted { get; }
        SyncResult Result { get; }
        int ErrorCode { get; }
        string ErrorText { get; }
    }

    public static class IAsyncTaskHelper
    {
        /// <summary>
        /// Waits up to timeout ms for the task to end, starting it when nobody did, and returns its error code;
        /// -1 when it has not ended by then.
        /// </summary>
        public static int WaitResultErrorCode(IAsyncTask task, int timeout)
        {
            AsyncTask at = task as AsyncTask;
            if (at != null)
            {
                at.Start();
                // A negative timeout waits without limit. Only an AsyncTask gets the timeout; any
                // other task is waited on with no limit. The -1 for timing out is also the code
                // Run stores when OnWork throws without setting one.
                if (!at.doneEvent.WaitOne(timeout))
                    return -1;
            }
            else
                task.WaitDone();
            return task.ErrorCode;
        }
    }

    /// <summary>
    /// A task run once on a worker thread (Start) or inline by a parent (ExecuteTask).
    /// Progress is 0..100; a parent maps a child's progress into the share (weight) of its current step.
    /// </summary>
    public partial class AsyncTask : IAsyncTask, IDisposable
    {
        private readonly SyncCompletedHandler completed;
        protected object userState;
        /// <summary>
        /// Set once Run has finished, after the completed handler. It is never reset, so a task
        /// runs only once.
        /// </summary>
        internal readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        /// <summary>
        /// Set by Cancel so that Sleep returns early; it is never reset.
        /// </summary>
        private readonly ManualResetEvent cancelEvent = new ManualResetEvent(false);
        /// <summary>
        /// Holds 0 or 1 and is claimed with Interlocked.Exchange, so Start and RunInline together
        /// run the work at most once.
        /// </summary>
        private int started;
        private volatile bool cancelled;
        private volatile bool done;
        private Thread runThread;
        /// <summary>
        /// Set by ExecuteTask before the child runs. Progress is forwarded to it as parentBase +
        /// parentShare * progress / 100.
        /// </summary>
        private AsyncTask parent;
        private double parentBase, parentShare;
        private IAsyncTask currentChild;
        private int stepIndex;
        private double stepDone;
        private double progress;

        public AsyncTask(SyncCompletedHandler completed, object userState)
        {
            this.completed = completed;
            this.userState = userState;
        }

        public int ErrorCode { get; protected set; }
        public string ErrorText { get; protected set; }
        public SyncResult Result { get; private set; }
        public bool IsCompleted { get { return done; } }
        public bool IsCancelled { get { return cancelled; } }
        public bool CanContinue { get { return !cancelled; } }
        public object UserState { get { return userState; } }

        /// <summary>Number of steps the work is split into; IncStep moves to the next.</summary>
        public int StepCount { get; set; }

        /// <summary>Overall progress, 0..100.</summary>
        public int Progress { get { return (int)progress; } }

        protected virtual bool OnWork(object userstate)
        {
            return DoWork(userstate);
        }

        /// <summary>Starts the work on a worker thread; a second call does nothing.</summary>
        public void Start()
        {
            if (Interlocked.Exchange(ref started, 1) != 0)
                return;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Waits for the end of the task, starting it when nobody did; true when it succeeded.</summary>
        public bool WaitDone()
        {
            Start();
            // Inside the completed handler on the run thread, done is already true but doneEvent
            // is not yet set. Skipping the wait there keeps the thread from waiting on itself.
            if (!done || runThread != Thread.CurrentThread)
                doneEvent.WaitOne();
            return Result == SyncResult.Success;
        }

        /// <summary>Runs the task on the calling thread, completed handler included, unless it was started.</summary>
        internal void RunInline()
        {
            if (Interlocked.Exchange(ref started, 1) == 0)
                Run();
        }

        private void Run()
        {
            runThread = Thread.CurrentThread;
            bool ok = false;
            try
            {
                // A task cancelled before it began skips OnWork and ends as Cancelled.
                ok = !cancelled && OnWork(userState);
            }
            catch (Exception ex)
            {
                Loger.WriteLine(GetType().Name + " failed: ", ex);
                // A code and text set by OnWork before it threw are kept; otherwise the exception
                // message and -1 are used.
                if (string.IsNullOrEmpty(ErrorText))
                    ErrorText = ex.Message;
                if (ErrorCode == 0)
                    ErrorCode = -1;
            }
            // Cancelled takes priority over the work's own result.
            Result = cancelled ? SyncResult.Cancelled : (ok ? SyncResult.Success : SyncResult.Failed);
            if (ok)
                OnProgress(100);
            done = true;
            // The handler runs before the waiters are released, so that what it does is seen by them.
            if (completed != null)
            {
                try
                {
                    completed(this, new SyncCompletedEventArgs(Result, ErrorCode, ErrorText, userState));
                }
                catch (Exception ex)
                {
                    Loger.WriteLine("Completed handler failed: ", ex);
                }
            }
            // Always set, even when the handler threw, so waiters are always released.
            doneEvent.Set();
        }

        public virtual void Cancel()
        {
            cancelled = true;
            cancelEvent.Set();
            // Read once into a local, because ExecuteTask clears currentChild while the child may
            // be cancelled from another thread.
            IAsyncTask child = currentChild;
            if (child != null)
                child.Cancel();
        }

        /// <summary>Waits ms milliseconds, or less when the task is cancelled.</summary>
        protected void Sleep(int ms)
        {
            cancelEvent.WaitOne(ms);
        }

        protected void IncStep()
        {
            stepIndex++;
            stepDone = 0;
            ReportStepProgress(0);
        }

        /// <summary>Progress inside the current step, 0..100.</summary>
        protected void ReportStepProgress(int percent)
        {
            // With StepCount 5 each step is 20. stepIndex 2, stepDone 0.3 and percent 50 give 2*20
            // + 20*0.8 = 56. stepIndex is capped at StepCount and the in-step part at 1, so the
            // result never passes 100.
            double size = StepCount > 0 ? 100.0 / StepCount : 100.0;
            OnProgress((int)(Math.Min(stepIndex, Math.Max(StepCount, 1)) * size + size * Math.Min(stepDone + percent / 100.0, 1.0)));
        }

        protected void OnProgress(int percent)
        {
            // Clamped to 0..100 before it is stored or passed up.
            progress = Math.Max(0, Math.Min(100, percent));
            AsyncTask p = parent;
            if (p != null)
                p.OnProgress((int)(parentBase + parentShare * progress / 100.0));
        }

        /// <summary>Runs a child to its end (inline when nobody started it) and returns its success.</summary>
        public bool ExecuteTask(IAsyncTask task)
        {
            return ExecuteTask(task, 1.0);
        }

        public bool ExecuteTask(IAsyncTask task, double weight)
        {
            // A null task or a cancelled parent returns false without moving stepDone.
            if (task == null || cancelled)
                return false;
            // With StepCount 7 each step is about 14.29. Weight 0.3 at stepIndex 0 and stepDone 0
            // gives parentBase 0 and parentShare about 4.29, so a child at 50 shows the parent at
            // 2.
            double size = StepCount > 0 ? 100.0 / StepCount : 100.0;
            AsyncTask child = task as AsyncTask;
            // Kept so that Cancel on this task reaches the running child.
            currentChild = task;
            try
            {
                if (child != null)
                {
                    child.parent = this;
                    child.parentBase = Math.Min(stepIndex, Math.Max(StepCount, 1)) * size + size * stepDone;
                    child.parentShare = size * weight;
                    // Runs on this thread. When the child was already started, RunInline does
                    // nothing and WaitDone below blocks until the child ends.
                    child.RunInline();
                }
                return task.WaitDone();
            }
            finally
            {
                currentChild = null;
                // Advances by the weight whether the child succeeded or not, and never past the
                // whole step.
                stepDone = Math.Min(1.0, stepDone + weight);
            }
        }

        public bool ExecuteTask(IAsyncTask task, string stepName, object tag, double weight)
        {
            Loger.WriteLine(string.Format("Step {0} ({1})", stepName, tag), LogLevel.Debug);
            return ExecuteTask(task, weight);
        }

        public bool ExecuteTask(IAsyncTask task, string stepName, object tag, string text, double weight)
        {
            Loger.WriteLine(string.Format("Step {0} ({1}): {2}", stepName, tag, text), LogLevel.Debug);
            return ExecuteTask(task, weight);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only signals cancel for a started, unfinished task; it does not wait for the worker
            // or close the events.
            if (disposing && !done && Volatile.Read(ref started) != 0)
                Cancel();
        }
    }
}
