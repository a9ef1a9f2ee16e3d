/*
 * Links two entities by ID and carries a settable sequence number.
 */
namespace Com.JalteRix.Util.Entities.Framework
{
	public interface IMN
	{
		BaseEntity GetToMBase();
		BaseEntity GetToNBase();
		long GetToM_ID();
		long GetToN_ID();
		int GetSeqNumber();
		void SetSeqNumber(int value);
	}
}
