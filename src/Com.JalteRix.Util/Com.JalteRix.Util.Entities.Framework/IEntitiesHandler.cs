/*
 * Contract for a component that supplies an entity context, saves changes, and reports build,
 * schema and version details.
 */
using System;

namespace Com.JalteRix.Util.Entities.Framework
{
public interface IEntitiesHandler
{
	EntityContext GetCtx();
	long SaveChanges(bool forcePrimary=false);

	bool IsLoadedFromSecondary { get; }
	bool IsInofficialBuild { get; }

	Version GetSchemaVersion();
	Version GetAppVersion();
	string GetProductName();
}
}
