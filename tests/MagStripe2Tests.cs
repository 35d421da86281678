/*
 * xUnit tests that open readers on temporary files of swipes, one line per swipe, and collect
 * every swipe and status event in one blocking queue. Next takes events in the order they were
 * raised and discards any that do not match. The tests cover Config defaults and rules, track and
 * PAN parsing, config changes between swipes, an undersized buffer, a device that cannot open,
 * disposal during a wait and the Design component.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Symbol.MagStripe2;
using Xunit;

public class MagStripe2Tests
{
	private const string Resource = "Symbol.MagStripe2.Design.Resource";
	private const string Visa = "%B4111111111111111^DOE/JOHN^2512101?;4111111111111111=2512101?";
	private const string NoTrack1 = ";5500000000000004=2701?;0123?";

	// what the reader or component raised, in order
	private readonly BlockingCollection<object> pEvents = new BlockingCollection<object>();

	private static string SwipeFile(params string[] swipes)
	{
		string sPath = Path.GetTempFileName();
		// the file path serves as the device name, and each Swipe reads the next line.
		File.WriteAllLines(sPath, swipes);
		return sPath;
	}

	private Symbol.MagStripe2.MagStripe2 Open(params string[] swipes)
	{
		Symbol.MagStripe2.MagStripe2 reader = new Symbol.MagStripe2.MagStripe2(SwipeFile(swipes), Resource);
		// Add converts to both delegate types, so swipes and statuses share one queue.
		reader.OnSwipe += pEvents.Add;
		reader.OnStatus += pEvents.Add;
		return reader;
	}

	private T Next<T>(Func<T, bool> match)
	{
		while (true)
		{
			// waits up to 5000 ms for each item; discarded items are gone for later calls.
			Assert.True(pEvents.TryTake(out object item, 5000), "no " + typeof(T).Name);
			if (item is T t && match(t))
				return t;
		}
	}

	private MagStripeData NextSwipe(Symbol.MagStripe2.MagStripe2 reader)
	{
		Assert.Equal(Results.PENDING, reader.Swipe());
		return Next<MagStripeData>(d => true);
	}

	private static string Sets(Config.SentinelsClass sets)
	{
		string s = "";
		for (int i = 0; i < sets.Length; i++)
			s += sets[i].StartSentinel + sets[i].EndSentinel;
		return s;
	}

	[Fact]
	public void ConfigRules()
	{
		using Symbol.MagStripe2.MagStripe2 reader = Open();
		Config config = reader.Config;
		Config.SentinelsClass track3 = config.TrackSentinels.Track3;
		Assert.Equal("%?", Sets(config.TrackSentinels.Track1));
		Assert.Equal(";?", Sets(config.TrackSentinels.Track2));
		Assert.Equal(";?%?+?", Sets(track3));
		Assert.Equal("%B^;=", Sets(config.PANDataSentinels));
		Assert.Equal(2048, config.BufferSize);

		// a set already in the list is accepted but not added twice.
		Assert.Equal(Results.SUCCESS, track3.Add("%", "?"));
		Assert.Equal(";?%?+?", Sets(track3));
		Assert.Equal(Results.SUCCESS, track3.Delete("+", "?"));
		Assert.Equal(Results.ITEM_NOTFOUND, track3.Delete("+", "?"));
		track3.Delete(0);
		Assert.Equal("%?", Sets(track3));
		track3.DeleteAll();
		Assert.Equal("", Sets(track3));

		// 4096 leaves 2048 in place without an exception, while a negative value throws the
		// NEGATIVENUM text.
		config.BufferSize = 4096;
		Assert.Equal(2048, config.BufferSize);
		string sNegative = new System.Resources.ResourceManager(Resource, typeof(Config).Assembly).GetString("NEGATIVENUM");
		Assert.False(String.IsNullOrEmpty(sNegative));
		Assert.Equal(sNegative, Assert.Throws<InvalidUsageException>(() => config.BufferSize = -1).Message);
		Assert.Equal(sNegative, Assert.Throws<InvalidUsageException>(() => track3.Delete(-1)).Message);
	}

	[Fact]
	public void SwipesReadInOrder()
	{
		using Symbol.MagStripe2.MagStripe2 reader = Open(Visa, NoTrack1);
		MagStripeData card = NextSwipe(reader);
		Assert.Equal("B4111111111111111^DOE/JOHN^2512101", card.Track1);
		Assert.Equal("4111111111111111=2512101", card.Track2);
		Assert.Equal("", card.Track3);
		Assert.Equal("4111111111111111", card.PANData);

		card = NextSwipe(reader);
		Assert.Equal("", card.Track1);
		Assert.Equal("5500000000000004=2701", card.Track2);
		Assert.Equal("0123", card.Track3);
		Assert.Equal("5500000000000004", card.PANData);
	}

	[Fact]
	public void ConfigChangeAppliesToNextSwipe()
	{
		using Symbol.MagStripe2.MagStripe2 reader = Open(NoTrack1, NoTrack1);
		Assert.Equal("5500000000000004=2701", NextSwipe(reader).Track2);

		// with ";?" gone, Track2 no longer matches at 0, so Track3 takes that track; removing set
		// 1 leaves only "%B", which is not in the text.
		reader.Config.TrackSentinels.Track2.Delete(";", "?");
		reader.Config.PANDataSentinels.Delete(1);
		MagStripeData card = NextSwipe(reader);
		Assert.Equal("", card.Track2);
		Assert.Equal("5500000000000004=2701", card.Track3);
		Assert.Equal("", card.PANData);
	}

	[Fact]
	public void SwipeLongerThanBufferIsAnError()
	{
		using Symbol.MagStripe2.MagStripe2 reader = Open(Visa);
		// 16 is shorter than the Visa line, so the read fails and an ERROR status comes instead of
		// a swipe.
		reader.Config.BufferSize = 16;
		reader.Swipe();
		Assert.Equal(Results.MSR_ERR_SIZE, Next<StatusData>(s => s.EventType == EventTypes.ERROR).Result);
	}

	[Fact]
	public void DeviceThatCannotOpenThrows()
	{
		InvalidUsageException e = Assert.Throws<InvalidUsageException>(
			() => new Symbol.MagStripe2.MagStripe2("/no/such/port", Resource));
		Assert.Contains("/no/such/port", e.Message);
	}

	[Fact]
	public void DisposeEndsWaitingSwipe()
	{
		Symbol.MagStripe2.MagStripe2 reader = Open();
		reader.Swipe();
		// waiting for READY puts the thread in its read loop before the second Swipe.
		Next<StatusData>(s => s.State == States.READY);
		Assert.Equal(Results.PENDING, reader.Swipe());
		// the file holds no swipe, so only disposal can end the read loop.
		Assert.True(System.Threading.Tasks.Task.Run(reader.Dispose).Wait(5000), "Dispose did not end the wait");
		// IDLE from the reading thread comes before STOPPED because Dispose joins that thread
		// first.
		Assert.Equal(States.IDLE, Next<StatusData>(s => true).State);
		Assert.Equal(States.STOPPED, Next<StatusData>(s => true).State);
		Assert.Equal(Results.NOTENABLED, reader.Swipe());
	}

	[Fact]
	public void DesignComponentForwardsSwipes()
	{
		Symbol.MagStripe2.Design.MagStripe2 component = new Symbol.MagStripe2.Design.MagStripe2();
		component.DeviceName = SwipeFile(Visa, NoTrack1);
		component.OnSwipe += pEvents.Add;
		component.OnStatus += pEvents.Add;
		// enabling starts reading, and swipes arrive in file order without calls to Swipe.
		component.EnableMagstripe = true;

		Assert.Equal("4111111111111111", Next<MagStripeData>(d => true).PANData);
		Assert.Equal("0123", Next<MagStripeData>(d => true).Track3);
		Assert.Equal(2048, component.GetMagStripe2().Config.BufferSize);
		// a READY after the second card shows that another read has started.
		Next<StatusData>(s => s.State == States.READY);

		component.Dispose();
		Assert.Null(component.GetMagStripe2());
		Next<StatusData>(s => s.State == States.STOPPED);

		// a handler may disable the component
		Symbol.MagStripe2.Design.MagStripe2 stopping = new Symbol.MagStripe2.Design.MagStripe2();
		stopping.DeviceName = SwipeFile(Visa);
		// this runs on the reading thread, so disposal there depends on Dispose skipping its Join.
		stopping.OnSwipe += d => stopping.EnableMagstripe = false;
		stopping.OnStatus += pEvents.Add;
		stopping.EnableMagstripe = true;
		Next<StatusData>(s => s.State == States.STOPPED);
		Assert.Null(stopping.GetMagStripe2());
	}
}
