/*
 * Looks up registered entity schemata by name or by CLR type, and also gives a count and an
 * enumeration of all of them.
 */
using System;
using System.Collections.Generic;

namespace Com.JalteRix.Util.Entities.Framework
{
public interface ISchemaRegistry
{
	long SchemaCount { get; }
	IEnumerable<EntitySchema> GetRegisteredSchemata();
	bool HasRegisteredSchema(string name);
	bool HasRegisteredSchema(Type clrType);
	EntitySchema GetRegisteredSchema(string name);
	EntitySchema GetRegisteredSchema(Type clrType);
}
}
