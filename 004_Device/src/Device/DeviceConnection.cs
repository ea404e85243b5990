/*
 * Models a device before and during connection. DeviceBaseInfo holds the identity fields, and
 * DeviceConnection drives connect, wait-ready and disconnect through abstract steps that a
 * platform subclass supplies. Connect and wait-ready hand their step to a new AsyncTask and call
 * Start, while disconnect calls RunInline. Status starts as Disconnected, can be set only by
 * subclasses, and is the only input to IsOnline. Progress is reported through the Connecting event
 * from three hooks and through DisConnected.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>What a device tells of itself before it is connected.</summary>
    public class DeviceBaseInfo : IDisposable
    {
        /// <summary>
        /// Every value is stored as given, with no validation, and cannot be changed afterwards.
        /// </summary>
        public DeviceBaseInfo(string id, string displayName, string manufacturer, string model, string serialNumber, string osVersion,
            MobilePlatformID platform, string productType, string connectionName, bool isWireless)
        {
            Id = id;
            DisplayName = displayName;
            Manufacturer = manufacturer;
            Model = model;
            SerialNumber = serialNumber;
            OSVersion = osVersion;
            OSPlatform = platform;
            ProductType = productType;
            ConnectionName = connectionName;
            IsWireless = isWireless;
        }

        public string Id { get; private set; }
        public string DisplayName { get; private set; }
        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string OSVersion { get; private set; }
        public MobilePlatformID OSPlatform { get; private set; }
        public string ProductType { get; private set; }
        public string ConnectionName { get; private set; }
        public bool IsWireless { get; private set; }

        /// <summary>
        /// Standard dispose pattern. The base Dispose(bool) does nothing, so disposing only has an
        /// effect in subclasses that override it.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace ZALRELIN.Device.Connection
{
    public class DeviceConnectingEventArgs : EventArgs
    {
        /// <summary>
        /// Task, status and cancelled flag are fixed at construction, so every handler sees the
        /// same snapshot.
        /// </summary>
        public DeviceConnectingEventArgs(IAsyncTaskExecution task, DeviceConnectionStatus status, bool cancelled)
        {
            Task = task;
            Status = status;
            Cancelled = cancelled;
        }

        public IAsyncTaskExecution Task { get; private set; }
        public DeviceConnectionStatus Status { get; private set; }
        public bool Cancelled { get; private set; }
    }

    /// <summary>
    /// The connection to one device: BeginConnect runs DoConnect on a task, DisConnect runs DoDisConnect
    /// before it returns. Disposing it disposes the device's base info.
    /// </summary>
    public abstract class DeviceConnection : IDeviceConnection, IDisposable
    {
        /// <summary>
        /// Owned by this connection: Dispose disposes it, so anyone else holding the same object
        /// will find it disposed.
        /// </summary>
        private readonly DeviceBaseInfo deviceInfo;
        private readonly DeviceConnectionMode mode;

        protected DeviceConnection(DeviceBaseInfo deviceInfo, DeviceConnectionMode mode)
        {
            this.deviceInfo = deviceInfo;
            this.mode = mode;
            // Nothing else in this class assigns Status, so IsOnline changes only when a subclass
            // sets it.
            Status = DeviceConnectionStatus.Disconnected;
        }

        /// <summary>Raised when connecting begins, when it succeeds, and when it ends.</summary>
        public event EventHandler<DeviceConnectingEventArgs> Connecting;

        /// <summary>
        /// Raised only through OnDisConnected, which a subclass has to call; DisConnect itself does
        /// not raise it.
        /// </summary>
        public event EventHandler DisConnected;

        public DeviceConnectionStatus Status { get; protected set; }

        public bool IsOnline
        {
            // Both Connecting and Disconnected count as offline.
            get { return Status == DeviceConnectionStatus.Connected; }
        }

        public DeviceBaseInfo DeviceInfo
        {
            get { return deviceInfo; }
        }

        public DeviceConnectionMode Mode
        {
            get { return mode; }
        }

        /// <summary>Starts connecting; the task succeeds when the device reached toStatus.</summary>
        public IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            // The lambda captures toStatus, wndOwner and options so that DoConnect receives them
            // on the task. The task's own state argument is null because everything travels
            // through the closure.
            return Start(t => DoConnect(t, toStatus, wndOwner, options), completed, userState);
        }

        /// <summary>Waits on a task until the connected device is in expectState.</summary>
        public IAsyncTask WaitReady(WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            return Start(t => DoWaitReady(t, expectState, wndOwner, options), completed, userState);
        }

        private static IAsyncTask Start(Func<AsyncTask, bool> work, SyncCompletedHandler completed, object userState)
        {
            // The state parameter is ignored by the lambda. completed and userState are handed to
            // the task unchanged.
            AsyncTask task = new AsyncTask((t, state) => work(t), null, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>Disconnects before it returns; the task tells how it went.</summary>
        public IAsyncTask DisConnect(SyncCompletedHandler completed, object userState)
        {
            // Unlike Start, this passes the method group DoDisConnect directly as the task body.
            AsyncTask task = new AsyncTask(DoDisConnect, null, completed, userState);
            task.RunInline();
            return task;
        }

        /// <summary>
        /// Returns which preconditions hold as flags; Invalid (0) means none of them.
        /// </summary>
        public abstract DeviceConnectPrepareStatus ConnectPrepareCheck();

        /// <summary>
        /// Subclasses perform the actual connect here. They also set Status and call the On hooks,
        /// since the base class does neither.
        /// </summary>
        protected abstract bool DoConnect(IAsyncTaskExecution parentTask, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options);

        protected abstract bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, IntPtr wndOwner, ConnectionOptions options);

        protected abstract bool DoDisConnect(IAsyncTaskExecution task, object userState);

        /// <summary>
        /// All three hooks raise the same Connecting event, so handlers tell the phase apart from
        /// the Status and Cancelled in the arguments. An override that skips the base call
        /// suppresses the event for that phase.
        /// </summary>
        protected virtual void OnBeginConnected(DeviceConnectingEventArgs e)
        {
            RaiseConnecting(e);
        }

        protected virtual void OnConnected(DeviceConnectingEventArgs e)
        {
            RaiseConnecting(e);
        }

        protected virtual void OnEndConnected(DeviceConnectingEventArgs e)
        {
            RaiseConnecting(e);
        }

        private void RaiseConnecting(DeviceConnectingEventArgs e)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<DeviceConnectingEventArgs> handler = Connecting;
            if (handler != null)
                handler(this, e);
        }

        protected virtual void OnDisConnected(EventArgs e)
        {
            EventHandler handler = DisConnected;
            if (handler != null)
                handler(this, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An override that does not call base.Dispose(disposing) leaves the device info
        /// undisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && deviceInfo != null)
                deviceInfo.Dispose();
        }
    }

    /// <summary>A connection to a device that is not reached over a transport (a backup archive).</summary>
    public abstract class VirtualDeviceConnection : DeviceConnection
    {
        /// <summary>
        /// Adds nothing to DeviceConnection; it passes its arguments to the base constructor and
        /// only marks the kind of connection.
        /// </summary>
        protected VirtualDeviceConnection(DeviceBaseInfo deviceInfo, DeviceConnectionMode mode)
            : base(deviceInfo, mode)
        {
        }
    }
}
