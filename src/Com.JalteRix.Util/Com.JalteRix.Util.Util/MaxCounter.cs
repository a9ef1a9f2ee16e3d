/*
 * Running maximum guarded by a lock and starting at 0, so only positive values ever raise it;
 * Reset returns it to 0.
 */
namespace Com.JalteRix.Util.Util
{
	public class MaxCounter : IAverageCounter
	{
		int _Max;

		object _lockThis = new object();

		public MaxCounter()
		{
			_Max = 0;
		}

		public int AddValue(int newValue)
		{
			lock (_lockThis)
			{
				if (newValue > _Max)
				{
					_Max = newValue;
				}
				return _Max;
			}
		}

		public void Reset()
		{
			lock (_lockThis)
			{
				_Max = 0;
			}
		}
	}
}
