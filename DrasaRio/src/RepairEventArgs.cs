using System;

namespace DrasaRio
{
	/// <summary>
	/// Asks the host whether a drive may be repaired. dialogResult false skips the test.
	/// </summary>
	public class RepairEventArgs : EventArgs
	{
		public string message;
		public bool dialogResult;
		public bool noRepair;

		public RepairEventArgs(string message)
		{
			this.message = message;
		}
	}
}
