/*
 * Configuration and shared types for the card reader. Config holds the buffer size, the PIN
 * encryption format and two sentinel collections: start and end marker pairs for each track, and
 * pairs for PAN data. The constructor seeds both collections with defaults. SentinelsClass is an
 * ordered list of SentinelSet pairs in which Add ignores exact duplicates and Delete by value
 * removes every match. Results gathers status codes, and several of its names share one value. The
 * enums and sequential structs below give wait results, states, event actions and the fixed-size
 * records used for native version and device-find data.
 */
using System;  
using System.Collections;
using System.Resources;
using System.Runtime;
using System.Runtime.InteropServices;

namespace Symbol.MagStripe2
{
	public class Config
	{
		private byte pPINEncryptionFormat;
		
		#region Sentinels set methods

		// members 
		private SentinelsClass pPANDataSentinels;
		private TrackSentinelsClass pTrackSentinels;
		private bool pbIsDCR;
		/// <summary>
		/// Kept between 0 and 2048 by the BufferSize setter.
		/// </summary>
		private int pnBufferSize;
		/// <summary>
		/// Supplies localized messages for exceptions, such as "NEGATIVENUM".
		/// </summary>
		private ResourceManager Resource;

		// DCR constructor
		internal Config(bool bIsDCR, ResourceManager resource)
		{
			this.Resource = resource;
			pbIsDCR = bIsDCR;
			pPINEncryptionFormat = 0; // Default PIN Encryption Format is 0
			pnBufferSize = 2048; // Default for buffer size

			// Track 3 gets three start sentinels sharing one end sentinel, which shows that a
			// single track list can hold several pairs.
			pTrackSentinels = new TrackSentinelsClass(this.Resource);

			pTrackSentinels.Track1.Add("%", "?");
			pTrackSentinels.Track2.Add(";", "?");
			pTrackSentinels.Track3.Add(";", "?");
			pTrackSentinels.Track3.Add("%", "?");
			pTrackSentinels.Track3.Add("+", "?");

			pPANDataSentinels = new SentinelsClass(this.Resource);
			pPANDataSentinels.Add("%B", "^");
			pPANDataSentinels.Add(";", "=");

		}// end constructor

		
		public class SentinelsClass
		{
			/// <summary>
			/// Holds SentinelSet items in insertion order; the indexer and Delete(int) use this
			/// order.
			/// </summary>
			private ArrayList pSentinelSets;
			private ResourceManager Resource;
			#region Constructors
			internal SentinelsClass(ResourceManager resource)
			{				
				this.Resource = resource;			
				pSentinelSets = new ArrayList();
			}

			#endregion //constructor

			#region Length and Index methods

			
			public int Length
			{
				get {return pSentinelSets.Count;}
			}

			
			public SentinelSet this[int index]
			{
				// An index outside 0..Length-1 throws from ArrayList.
				get {return (SentinelSet)pSentinelSets[index];}
			}

			#endregion //length and Index methods
			
			#region Add and Delete methods

			
			/// <summary>
			/// Matching needs both strings to be equal. SUCCESS is returned whether or not the pair
			/// was added, so the result cannot tell the caller about a duplicate; after
			/// construction, Track1.Add("%", "?") leaves Length at 1.
			/// </summary>
			public Results Add(string startSentinel, string endSentinel)
			{
				// look through the current sentinels and check for a match.
				for (int i = 0; i < pSentinelSets.Count; i++)
					if (((SentinelSet)pSentinelSets[i]).StartSentinel == startSentinel
						&& ((SentinelSet)pSentinelSets[i]).EndSentinel == endSentinel)
						return Results.SUCCESS;

				pSentinelSets.Add(new SentinelSet(startSentinel, endSentinel));
				return Results.SUCCESS;
			}

			//Deletes sentinel set(s) from the list
			public Results Delete(string startSentinel, string endSentinel)
			{
				// Becomes SUCCESS only if at least one pair matched.
				Results sRes = Results.ITEM_NOTFOUND;

				for (int i = 0; i < pSentinelSets.Count; i++)
				{
					if (((SentinelSet)pSentinelSets[i]).StartSentinel == startSentinel
						&& ((SentinelSet)pSentinelSets[i]).EndSentinel == endSentinel)
					{
						pSentinelSets.RemoveAt(i);
						// Stepping back after RemoveAt makes the loop check the item that moved
						// into slot i, so adjacent matches are not skipped.
						i--;
						sRes = Results.SUCCESS;
					}
				}
				
				return sRes;
			}

			
			public Results Delete(int index)
			{
				// Only negative indexes get the localized error; an index past the end throws from
				// ArrayList.RemoveAt.
				if (index < 0)
					throw new InvalidUsageException(this.Resource.GetString("NEGATIVENUM"));

				pSentinelSets.RemoveAt(index);
				return Results.SUCCESS;
			}

			
			public Results DeleteAll()
			{
				pSentinelSets.Clear();
				return Results.SUCCESS;
			}

			#endregion
			
		} // End Class SentinelsClass

		
		/// <summary>
		/// An immutable pair; its constructor is internal, so callers get new sets only through
		/// Add.
		/// </summary>
		public class SentinelSet
		{
			private string psStartSentinel;
			private string psEndSentinel;
			internal SentinelSet(string startSentinel, string endSentinel)
			{
				psStartSentinel = startSentinel;
				psEndSentinel = endSentinel;
			}

			public string StartSentinel
			{
				get {return psStartSentinel;}
			}
			
			public string EndSentinel
			{
				get {return psEndSentinel;}
			}
		}// end class sentinelset

		
		/// <summary>
		/// Three independent lists, one per track, which share one resource manager.
		/// </summary>
		public class TrackSentinelsClass
		{
			private SentinelsClass pTrack1;
			private SentinelsClass pTrack2;
			private SentinelsClass pTrack3;
			internal TrackSentinelsClass(ResourceManager resource)
			{				
				pTrack1 = new SentinelsClass(resource);
				pTrack2 = new SentinelsClass(resource);
				pTrack3 = new SentinelsClass(resource);
			}// end ctor

			
			public SentinelsClass Track1
			{
				get {return pTrack1;}
			}

			
			public SentinelsClass Track2
			{
				get {return pTrack2;}
			}

			
			public SentinelsClass Track3
			{
				get {return pTrack3;}
			}

		}// end class TrackSentinelClass

		
		/// <summary>
		/// Fixed by the constructor; there is no setter.
		/// </summary>
		public bool IsDCR
		{
			get	{return pbIsDCR;}
		}
		#endregion

		#region properties

		
		public int BufferSize
		{
			get	{return pnBufferSize;}
			set
			{
				// is the argument out of bounds?
				if (value < 0)
					throw new InvalidUsageException(this.Resource.GetString("NEGATIVENUM"));

				// Values above the maximum are clamped rather than rejected: 4096 stores 2048,
				// while 0 is accepted as given.
				if (value > 2048)
					pnBufferSize = 2048;

				else
					pnBufferSize = value;
			}
		}

		
		public byte PINEncryptionFormat
		{
			get	{return pPINEncryptionFormat;}
			set {pPINEncryptionFormat = value;}
		} // end property PINEncryptionFormat

		
		public TrackSentinelsClass TrackSentinels
		{
			get {return pTrackSentinels;}
		}//end property TrackSentitnels
		
		
		public SentinelsClass PANDataSentinels
		{
			get {return pPANDataSentinels;}
		}//end property PandataSentinels

		#endregion	
	} // end class Config

	
	public enum Results
	{
		SUCCESS				= 0,
		/// <summary>
		/// These codes have the top bit set, so they are negative as int and need an unchecked
		/// cast.
		/// </summary>
		CANCELED            = unchecked((int)0xA000001D),
		NOTENABLED          = unchecked((int)0xA0000010),
		// operation will complete at a later time;
		PENDING				= unchecked((int)0xA000001F),
		ITEM_NOTFOUND		= unchecked((int)0xA0000020),
		INVALID_DEVICE      = unchecked((int)0xA0000021),
		/// <summary>
		/// MSR_SUCCESS shares 0 with SUCCESS, and each MSR3000_ code except DEVICEREMOVED has the
		/// same value as the MSR_ code of the same suffix, so turning such a value back into a name
		/// may give either alias.
		/// </summary>
		MSR_SUCCESS			= 0, 
		MSR_ERR_GLOBAL		= 0x20000001, 
		MSR_ERR_PARAMETER	= 0x20000002,
		MSR_ERR_NOTOPEN 	= 0x20000003, 
		MSR_ERR_STILLOPEN 	= 0x20000004, 
		MSR_ERR_MEMORY		= 0x20000005,
		MSR_ERR_SIZE		= 0x20000006,
		MSR_ERR_NAK 		= 0x20000007,
		MSR_ERR_BAD_ANS 	= 0x20000008,
		MSR_ERR_TIMEOUT 	= 0x20000009,
		MSR_ERR_ROM 		= 0x2000000a,
		MSR_ERR_RAM 		= 0x2000000b,
		MSR_ERR_EEPROM 		= 0x2000000c,
		MSR_ERR_RES 		= 0x2000000d,
		MSR_ERR_CHECKSUM 	= 0x2000000e,
		MSR_ERR_BADREAD 	= 0x2000000f,
		MSR_ERR_NODATA		= 0x20000010,
		MSR_ERR_NULLPOINTER = 0x20000011,
		MSR_ERR_BUSY		= 0x20000012, 
		MSR_ERR_WAKEUP		= 0x20000013,
		MSR_ERR_BUFFERED_MODE	= 0x20000014,
		MSR_ERR_UNBUFFERED_MODE	= 0x20000015,
		MSR_ERR_PORTEVENT	= 0x20000016,
		MSR_ERR_OPENFAILURE = 0x20000017,
		MSR_ERR_BATTERYLOW	= 0x20000018,
		MSR_ERR_POWERDOWN	= 0x20000019,
		MSR_ERR_OSERROR		= 0x2000001a,
		MSR3000_ERR_PARAMETER	= 0x20000002,	/**< error in caller parameters */
		MSR3000_ERR_SIZE 		= 0x20000006,	/**< incorrect buffer size */
		MSR3000_ERR_NODATA		= 0x20000010,	/**< no data read */
		MSR3000_ERR_OSERROR		= 0x2000001a,	/**< error given by OS */
		MSR3000_ERR_DEVICEREMOVED = 0x20000021,
		NOSWIPEISSUED        = 0x20000050,
		INVALID_TIMEOUT      = 0x20000051,
	}; // end enum Results

	
	public enum EventTypes
	{
		STATE_CHANGE    = 0,
		ERROR           = 1,
		// Secondary enums
		FIRST       = STATE_CHANGE,
		LAST        = ERROR
	}; // end enum EventTypes

	/// <summary>
	/// These values follow the Win32 wait function results: WAIT_OBJECT_n is the index of the
	/// signaled handle, and the timeout, abandoned and failed results have their fixed codes.
	/// </summary>
	internal enum WaitResult : uint
	{
		WAIT_OBJECT_0 = 0x00000000,
		WAIT_OBJECT_1 = 0x00000001,
		WAIT_OBJECT_2 = 0x00000002,
		WAIT_OBJECT_3 = 0x00000003,
		WAIT_OBJECT_4 = 0x00000004,
		WAIT_OBJECT_5 = 0x00000005,
		WAIT_OBJECT_6 = 0x00000006,
		WAIT_TIMEOUT = 258,
		WAIT_FAILED = 0xFFFFFFFF,
		WAIT_ABANDONED = 128,
	} // enum WaitResult

	/// <summary>
	/// The sequential layout and 260-character inline strings must match the native record exactly;
	/// changing a SizeConst or the field order would shift every later field when marshaled.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct MSR_VERSIONINFO 
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szDLLVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szFWVersion;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szAPIVersion;
	};

	[StructLayout(LayoutKind.Sequential)]
	internal struct MSR_FINDINFO 
	{
		//Windows OS only supports max 256 character file name length 
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szDeviceName;	
		//Windows OS only supports max 256 character file name length 
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szPortName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szFriendlyName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260 )]
		internal string szRegistryBasePath;
	};

	
	public enum States
	{
		STOPPED    = 0,
		IDLE       = 1,
		READY      = 2,
	}; //end State enum

	internal enum EventAction : uint
	{
	    EVENT_PULSE    =   0x00000001,        
		EVENT_RESET    =   0x00000002,        
		EVENT_SET      =   0x00000003,       
	} // end enum EventAction

}// End namespace MagStripe2
