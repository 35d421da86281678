/*
 * splits a card's text into three tracks and a PAN. The tracks are read in turn from one shared
 * position: a track is taken only if one of its start sentinels sits exactly there, and it runs to
 * that set's end sentinel. A track that does not start there is empty and leaves the position
 * unchanged. The PAN is searched for anywhere in the text.
 */
using System;

namespace Symbol.MagStripe2
{
	public class MagStripeData
	{
		private string psTrack1;
		private string psTrack2;
		private string psTrack3;
		/// <summary>
		/// stays empty when no PAN start sentinel occurs or its end sentinel is missing.
		/// </summary>
		private string psPANData = String.Empty;

		// splits a card's raw text with the sentinel sets of the reader's Config
		internal MagStripeData(string rawData, Config config)
		{
			// for ";5500000000000004=2701?;0123?": Track1's "%" fails at 0, Track2's ";" matches
			// and ends at the "?" at 22, position becomes 23, and Track3 reads "0123".
			int nPosition = 0;
			psTrack1 = Track(rawData, config.TrackSentinels.Track1, ref nPosition);
			psTrack2 = Track(rawData, config.TrackSentinels.Track2, ref nPosition);
			psTrack3 = Track(rawData, config.TrackSentinels.Track3, ref nPosition);

			for (int i = 0; i < config.PANDataSentinels.Length; i++)
			{
				Config.SentinelSet set = config.PANDataSentinels[i];
				int nStart = rawData.IndexOf(set.StartSentinel, StringComparison.Ordinal);
				if (nStart < 0)
					continue;

				nStart += set.StartSentinel.Length;
				int nEnd = rawData.IndexOf(set.EndSentinel, nStart, StringComparison.Ordinal);
				if (nEnd >= 0)
					psPANData = rawData.Substring(nStart, nEnd - nStart);
				// the first set whose start sentinel occurs decides, even if its end sentinel is
				// missing.
				break;
			}
		}// end constructor

		// the track that starts at nPosition with one of its start sentinels, or empty
		private static string Track(string rawData, Config.SentinelsClass sentinels, ref int nPosition)
		{
			for (int i = 0; i < sentinels.Length; i++)
			{
				Config.SentinelSet set = sentinels[i];
				// near the end of the text the compared part is shorter than the sentinel, so no
				// set matches.
				if (String.CompareOrdinal(rawData, nPosition, set.StartSentinel, 0, set.StartSentinel.Length) != 0)
					continue;

				int nStart = nPosition + set.StartSentinel.Length;
				// a set whose end sentinel is missing lets the next set be tried.
				int nEnd = rawData.IndexOf(set.EndSentinel, nStart, StringComparison.Ordinal);
				if (nEnd >= 0)
				{
					nPosition = nEnd + set.EndSentinel.Length;
					return rawData.Substring(nStart, nEnd - nStart);
				}
			}
			return String.Empty;
		}// end method Track

		public string Track1
		{
			get {return psTrack1;}
		}

		public string Track2
		{
			get {return psTrack2;}
		}

		public string Track3
		{
			get {return psTrack3;}
		}

		public string PANData
		{
			get {return psPANData;}
		}
	}// end class MagStripeData
}
