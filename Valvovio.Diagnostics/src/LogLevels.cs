using System;

namespace Valvovio.Diagnostics {
	/// <summary>
	/// Flags so a logger can enable several levels; Any sets all five bits, Debug stays outside it.
	/// </summary>
	[Flags]
	public enum LogLevels {
		None = 0x00,
		Information = 0x01,
		AuditSuccess = 0x02,
		Warning = 0x04,
		AuditFailure = 0x08,
		Error = 0x10,
		Any = 0x1F,
		Debug = 0x20
	}
}
