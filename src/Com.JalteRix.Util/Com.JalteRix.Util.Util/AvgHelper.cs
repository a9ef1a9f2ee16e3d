/*
 * Integer rounding helpers, including rounding byte counts to whole KiB or MiB.
 */
namespace Com.JalteRix.Util.Util
{
	public static class AvgHelper
	{
		static int KByte = 1024;
		static int MByte = KByte * 1024;

		public static int RoundToInt32(double from)
		{
			return (int)(from + 0.5);
		}

		public static int RoundToInt32(long from, long factor)
		{
			// Adding half the factor before the integer division rounds to nearest: 1536 bytes
			// with factor 1024 gives 2048 / 1024 = 2.
			from += factor / 2;
			from /= factor;
			return (int)from;
		}

		public static int RoundToKByte(long bytes)
		{
			return RoundToInt32(bytes, KByte);
		}

		public static int RoundToMByte(long bytes)
		{
			return RoundToInt32(bytes, MByte);
		}
	}
}
