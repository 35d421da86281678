/*
 * wraps the native msr driver: the constructor opens the port and builds a Config with the given
 * resource strings, and Swipe starts one background thread that polls MSR_Read until a card, an
 * error or disposal. That thread reports READY and then IDLE through OnStatus, then raises OnSwipe
 * with the parsed MagStripeData or an ERROR status. Swipe, Wait and Dispose share pbReading and
 * pbDisposed, and Swipe and Dispose check them under lock (this). Dispose stops the thread before
 * it closes the handle and reports STOPPED.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Symbol.MagStripe2
{
	public class MagStripe2 : IDisposable
	{
		// the reader's native driver (stubs/msr.c stands in for it)
		[DllImport("msr")]
		private static extern Results MSR_Open(string portName, out IntPtr handle);
		[DllImport("msr")]
		private static extern Results MSR_Read(IntPtr handle, byte[] buffer, int size, int timeout, out int length);
		[DllImport("msr")]
		private static extern Results MSR_Close(IntPtr handle);

		private Config pConfig;
		private IntPtr pHandle;
		private Thread pThread = null;
		private volatile bool pbDisposed = false;
		/// <summary>
		/// true from a thread start until its read loop ends; a Swipe in that window starts no
		/// second thread.
		/// </summary>
		private volatile bool pbReading = false;

		public delegate void OnSwipeHandler(MagStripeData magData);
		public event OnSwipeHandler OnSwipe;

		public delegate void OnStatusHandler(StatusData statusData);
		public event OnStatusHandler OnStatus;

		public MagStripe2(string deviceName, string resourceName)
		{
			ResourceManager resource = new ResourceManager(resourceName, typeof(MagStripe2).Assembly);
			pConfig = new Config(false, resource);

			if (MSR_Open(deviceName, out pHandle) != Results.MSR_SUCCESS)
				throw new InvalidUsageException(String.Format(resource.GetString("OPENFAILURE"), deviceName));
		}// end constructor

		public Config Config
		{
			get {return pConfig;}
		}

		// waits for one card in the background
		public Results Swipe()
		{
			lock (this)
			{
				if (pbDisposed)
					return Results.NOTENABLED;
				// a swipe already waits; its card answers this call too
				if (pbReading)
					return Results.PENDING;

				pbReading = true;
				pThread = new Thread(new ThreadStart(Wait));
				pThread.IsBackground = true;
				pThread.Start();
			}
			return Results.PENDING;
		}// end method Swipe

		private void Wait()
		{
			Status(EventTypes.STATE_CHANGE, States.READY, Results.SUCCESS);

			// the buffer is sized at each swipe, so a BufferSize set after construction applies to
			// the next Swipe.
			byte[] buffer = new byte[pConfig.BufferSize];
			int nLength = 0;
			Results result = Results.MSR_ERR_TIMEOUT;
			// each read gives up after its 100 timeout with MSR_ERR_TIMEOUT, so Dispose ends a
			// wait within one timeout; any other result ends the loop.
			while (!pbDisposed && result == Results.MSR_ERR_TIMEOUT)
				result = MSR_Read(pHandle, buffer, buffer.Length, 100, out nLength);
			// cleared before any event, so a handler that calls Swipe starts a new read.
			pbReading = false;

			Status(EventTypes.STATE_CHANGE, States.IDLE, Results.SUCCESS);
			// after disposal neither the card nor the error is reported; Dispose sends STOPPED
			// itself.
			if (pbDisposed)
				return;

			if (result != Results.MSR_SUCCESS)
				Status(EventTypes.ERROR, States.IDLE, result);
			else if (OnSwipe != null)
				OnSwipe(new MagStripeData(Encoding.ASCII.GetString(buffer, 0, nLength), pConfig));
		}// end method Wait

		private void Status(EventTypes eventType, States state, Results result)
		{
			if (OnStatus != null)
				OnStatus(new StatusData(eventType, state, result));
		}

		public void Dispose()
		{
			Thread thread;
			// Swipe checks pbDisposed under the same lock, so no thread can start after pThread is
			// taken here.
			lock (this)
			{
				if (pbDisposed)
					return;

				pbDisposed = true;
				thread = pThread;
			}

			// Dispose called from the reading thread, for example inside a handler, skips the
			// Join, since joining itself would never return.
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join();

			// closed only after the join, so MSR_Read never runs on a closed handle.
			MSR_Close(pHandle);
			Status(EventTypes.STATE_CHANGE, States.STOPPED, Results.SUCCESS);
		}// end method Dispose
	}// end class MagStripe2
}
