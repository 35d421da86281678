/*
 * carries the event type, state and result that MagStripe2 passes to OnStatus handlers; they are
 * set once at construction and only read afterwards.
 */
using System;

namespace Symbol.MagStripe2
{
	public class StatusData
	{
		private EventTypes pEventType;
		private States pState;
		private Results pResult;

		internal StatusData(EventTypes eventType, States state, Results result)
		{
			pEventType = eventType;
			pState = state;
			pResult = result;
		}// end constructor

		public EventTypes EventType
		{
			get {return pEventType;}
		}

		public States State
		{
			get {return pState;}
		}

		public Results Result
		{
			get {return pResult;}
		}
	}// end class StatusData
}
