/*
 * Keeps an integer exponential moving average under a lock: the first value after construction or
 * Reset becomes the average, and later values are blended in with weight smooth.
 */
namespace Com.JalteRix.Util.Util
{
	public class AverageEMA : IAverageCounter
	{
		double _Smooth;
		int _Avg;
		bool _Start;

		object _lockThis = new object();

		public AverageEMA(double smooth = 0.3)
		{
			Logging.Log.Util.DbgAssert(smooth < 1.0 && smooth > 0.0, "0 < smooth < 1 required!");

			_Smooth = smooth;
			_Avg = 0;
			_Start = true;
		}

		public int AddValue(int newValue)
		{
			lock (_lockThis)
			{
				if (_Start)
				{
					_Start = false;
					_Avg = newValue;
				}
				else
				{
					// Example with smooth 0.3: average 10 and new value 20 give 6 + 7 = 13.
					double newAvg = newValue * _Smooth;
					newAvg += _Avg * (1.0 - _Smooth);
					_Avg = AvgHelper.RoundToInt32(newAvg);
				}
				return _Avg;
			}
		}

		public void Reset()
		{
			lock (_lockThis)
			{
				_Avg = 0;
				_Start = true;
			}
		}
	}
}
