/*
 * Immutable event data for a sync outcome: a success flag, a message and a completion-notify flag,
 * all set once in the constructor and exposed through read-only properties.
 */
using System;

namespace Pelvitia.MyCloudBoard.Device.Desktop.Control
{
	public class SyncEventArgs : EventArgs
	{
		private readonly bool _success;

		private readonly string _message;

		private readonly bool _isNotifyComplete = true;

		/// <summary>
		/// Callers that omit isNotifyComplete get true.
		/// </summary>
		public SyncEventArgs(bool successFlag, string message, bool isNotifyComplete = true)
		{
			this._success = successFlag;
			this._message = message;
			this._isNotifyComplete = isNotifyComplete;
		}

		public bool Success
		{
			get
			{
				return this._success;
			}
		}

		public string Message
		{
			get
			{
				return this._message;
			}
		}

		public bool IsNotifyComplete
		{
			get { return this._isNotifyComplete; }
		}
	}
}
