namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Indicates the change type for the session change event.
    /// </summary>
    public enum SessionChangeReason : int
    {
        /// <summary>
        /// Notifies the service that a session has been connected to the console.
        /// </summary>
        ConsoleConnect = 1,

        /// <summary>
        /// Notifies the service that a session has been disconnected from the console.
        /// </summary>
        ConsoleDisconnect = 2,

        /// <summary>
        /// Notifies the service that a session has been connected to the terminal.
        /// </summary>
        RemoteConnect = 3,
        
        /// <summary>
        /// Notifies the service that a session has been disconnected from the terminal.
        /// </summary>
        RemoteDisconnect = 4,

        /// <summary>
        /// Notifies the service that the session has locked.
        /// </summary>
        SessionLock = 7,

        /// <summary>
        /// Notifies the service that a session is being logged as a user logs off.
        /// </summary>
        SessionLogOff = 6,

        /// <summary>
        /// Notifies the service that a session has logged on.
        /// </summary>
        SessionLogOn = 5,

        /// <summary>
        /// Notifies the service that the session has changed status to or from being remotely controlled.
        /// </summary>
        SessionRemoteControl = 9,

        /// <summary>
        /// Notifies the service that the session has unlocked.
        /// </summary>
        SessionUnlock = 8
    }
}
