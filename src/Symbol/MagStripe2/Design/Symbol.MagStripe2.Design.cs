/*
 * A component that owns the card reader. Turning EnableMagstripe on creates the reader, subscribes
 * to its swipe and status events and starts a swipe; turning it off, or disposing the component,
 * disposes the reader and clears it. Each swipe result is passed to OnSwipe subscribers and a new
 * swipe is started, so reading continues until the component is disabled. In design mode the flag
 * is stored but no reader is created.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace Symbol.MagStripe2.Design
{
	public class MagStripe2 : Component
	{
		
		private Symbol.MagStripe2.MagStripe2 pMagStripe2 = null;

		private bool pbEnableMagStripe = false;

		public delegate void OnSwipeEventHandler(MagStripeData magData);
		private event OnSwipeEventHandler pOnSwipe = null;

		public delegate void OnStatusEventHandler(StatusData statusData);
		private event OnStatusEventHandler pOnStatus = null;

		private string psDeviceName = String.Empty;

		
		public string DeviceName
		{
			get { return psDeviceName; }
			set { psDeviceName = value; }
		}

		private void Enable()
		{
			// The reader is built from DeviceName as it is at this moment, so set DeviceName
			// before enabling; changing it later only takes effect after a disable and re-enable.
			pMagStripe2 = new Symbol.MagStripe2.MagStripe2(psDeviceName, "Symbol.MagStripe2.Design.Resource");
			pMagStripe2.OnSwipe += new Symbol.MagStripe2.MagStripe2.OnSwipeHandler(pMagStripe2_OnSwipe);
			pMagStripe2.OnStatus += new Symbol.MagStripe2.MagStripe2.OnStatusHandler(pMagStripe2_OnStatus);

			pMagStripe2.Swipe();
		}

		private void pMagStripe2_OnStatus(StatusData statusData)
		{
			if (pOnStatus != null)
				pOnStatus(statusData);
		}

		private void pMagStripe2_OnSwipe(MagStripeData magData)
		{
			if (pOnSwipe != null)
				pOnSwipe(magData);
			// The null check stops the re-arming once Disable has cleared the reader, for example
			// when the flag is turned off from inside a swipe handler.
			if (pMagStripe2 != null)
				pMagStripe2.Swipe();
		}

		
		public event OnSwipeEventHandler OnSwipe
		{
			add
			{
				pOnSwipe += value;
			}
			remove
			{
				pOnSwipe -= value;
			}
		}

		
		public event OnStatusEventHandler OnStatus
		{
			add
			{
				pOnStatus += value;
			}
			remove
			{
				pOnStatus -= value;
			}
		}

		/// <summary>
		/// Returns null while disabled or in design mode.
		/// </summary>
		public Symbol.MagStripe2.MagStripe2 GetMagStripe2()
		{
			return pMagStripe2;
		}

		private void Disable()
		{
			if (pMagStripe2 != null)
			{
				pMagStripe2.Dispose();
				pMagStripe2 = null;
			}
		}
		
		public bool EnableMagstripe
		{
			get { return pbEnableMagStripe; }
			set
			{
				// Only a real change acts, so setting true twice does not create a second reader.
				if (value != pbEnableMagStripe)
				{
					pbEnableMagStripe = value;

					if (Site != null && Site.DesignMode)
						return;

					if (pbEnableMagStripe)
						Enable();
					else
						Disable();
				}
			}
		}

		
		public MagStripe2()
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Disable();
			base.Dispose(disposing);
		}
		
	} // end class magstripe2
}
