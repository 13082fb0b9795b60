namespace Valvovio.ServiceProcess
{
    /// <summary>
    /// Indicates the power status change that has occurred. The following are valid values.
    /// </summary>
    public enum PowerBroadcastStatus : int
    {
        /// <summary>
        /// Power status change: A request to suspend.
        /// </summary>
        QuerySuspend = 0,

        /// <summary>
        /// Power status change: A request has been denied to suspend, one or more services are not ready.
        /// </summary>
        QuerySuspendFailed = 2,

        /// <summary>
        /// Power status change: The computer has resumed.
        /// </summary>
        ResumeCritical = 6,

        /// <summary>
        /// Power status change: The computer has resumed from suspend.
        /// </summary>
        ResumeSuspend = 7,

        /// <summary>
        /// Power status change: The computer is suspending operations.
        /// </summary>
        Suspend = 4,

        /// <summary>
        /// Power status change: The battery is low.
        /// </summary>
        BatteryLow = 9,

        /// <summary>
        /// Power status change: The computer has resumed operation after being in suspended state for more than 24 hours;
        /// a <see cref="QuerySuspend"/> broadcast was sent with the <c>PBT_APMQUERYSUSPEND</c> event.
        /// </summary>
        ResumeAutomatic = 18,

        /// <summary>
        /// Power status change: Representing a power setting change event that is sent to indicate that the power source,
        /// remaining battery life percent, or fully charged battery life percent, has changed.
        /// </summary>
        PowerStatusChange = 10,

        /// <summary>
        /// Power status change: Representing an OEM-defined power setting event.
        /// </summary>
        OemEvent = 11
    }
}
