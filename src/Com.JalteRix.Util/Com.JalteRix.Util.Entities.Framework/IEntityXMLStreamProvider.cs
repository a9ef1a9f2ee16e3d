/*
 * Opens text readers and writers for entity XML chosen by a spec string.
 */
using System.IO;

namespace Com.JalteRix.Util.Entities.Framework
{
	public interface IEntityXMLStreamProvider
	{
		TextReader GetEntityXMLStreamToRead(string spec);
		TextWriter GetEntityXMLStreamToWrite(string spec);
	}
}
