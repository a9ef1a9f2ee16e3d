/*
 * Receives diagnostic messages at two levels, verbose and warning.
 */
namespace Com.JalteRix.Util.Entities.Framework
{
	public interface IDiagWriter
	{
		void DiagWriteVerbose(string msg);
		void DiagWriteWarning(string msg);
	}
}
