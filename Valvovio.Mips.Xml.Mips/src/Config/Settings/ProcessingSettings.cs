using System;

namespace Valvovio.Mips.Xml.Config.Settings
{
    /// <summary>
    /// How long a failed file waits, how old a file must be before it is sent, and how long sent
    /// files stay in the archive.
    /// </summary>
    public class ProcessingSettings
    {
        public ProcessingSettings()
        {
            QuarantineTimeHours = 1;
            ProcessDelaySeconds = 45;
            ArchivingDays = 30;
        }

        public int QuarantineTimeHours { get; set; }
        public int QuarantineTimeMinutes { get; set; }
        public int ProcessDelaySeconds { get; set; }
        public int ArchivingDays { get; set; }
    }
}
