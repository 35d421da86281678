/*
 * sets up the Design component on the device named by the first argument and prints every swipe's
 * tracks and PAN and every status event it raises; reading stays on until Enter is pressed.
 */
using System;
using Symbol.MagStripe2;

// reads the swipe file named on the command line through the Design component
class Program
{
	static void Main(string[] args)
	{
		Symbol.MagStripe2.Design.MagStripe2 magStripe = new Symbol.MagStripe2.Design.MagStripe2();
		magStripe.DeviceName = args[0];
		magStripe.OnSwipe += delegate(MagStripeData magData)
		{
			Console.WriteLine("Track1: {0}\nTrack2: {1}\nTrack3: {2}\nPAN: {3}",
				magData.Track1, magData.Track2, magData.Track3, magData.PANData);
		};
		magStripe.OnStatus += delegate(StatusData statusData)
		{
			Console.WriteLine("Status: {0} {1} {2}", statusData.EventType, statusData.State, statusData.Result);
		};

		// both handlers are attached first, so no event raised once reading is on goes unprinted.
		magStripe.EnableMagstripe = true;
		Console.WriteLine("Reading {0}; Enter stops.", args[0]);
		Console.ReadLine();
		magStripe.EnableMagstripe = false;
	}
}
