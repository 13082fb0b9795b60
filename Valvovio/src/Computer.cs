using System;

namespace Valvovio
{
	/// <summary>
	/// Static class for getting information about computer.
	/// </summary>
	public static class Computer
	{
		/// <summary>
		/// Gets name of the computer.
		/// </summary>
		public static string Name { get {
			return Environment.MachineName;
			} }

		/// <summary>
		/// Gets full name of operating system on the computer.
		/// </summary>
		public static string OSFullName { get {
			// Gives the platform and version text of the running system.
			return Environment.OSVersion.ToString();
			} }
	}
}
