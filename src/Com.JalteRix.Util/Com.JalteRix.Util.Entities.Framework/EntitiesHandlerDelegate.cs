/*
 * Forwards each member it implements to the wrapped handler, so a subclass only adds its own logic
 * on top. SaveChanges is the one virtual member and so the usual place for steps around the inner
 * save.
 */
using System;

namespace Com.JalteRix.Util.Entities.Framework
{
    /// <summary>
    /// Base of a handler that adds its own logic over another handler, which keeps the entities.
    /// </summary>
    public abstract class EntitiesHandlerDelegate : IEntitiesHandler
    {
        /// <summary>
        /// The wrapped handler that holds the entities. It is not checked for null, so a null
        /// handler fails only on the first forwarded call.
        /// </summary>
        protected IEntitiesHandler _Handler;

        protected EntitiesHandlerDelegate(IEntitiesHandler handler)
        {
            _Handler = handler;
        }

        public EntityContext GetCtx()
        {
            return _Handler.GetCtx();
        }

        /// <summary>
        /// Virtual so a subclass can run its own steps before or after the inner save. The return
        /// value is whatever the wrapped handler reports.
        /// </summary>
        public virtual long SaveChanges(bool forcePrimary = false)
        {
            return _Handler.SaveChanges(forcePrimary);
        }

        public bool IsLoadedFromSecondary { get { return _Handler.IsLoadedFromSecondary; } }
        public bool IsInofficialBuild { get { return _Handler.IsInofficialBuild; } }
        public Version GetSchemaVersion() { return _Handler.GetSchemaVersion(); }
        public Version GetAppVersion() { return _Handler.GetAppVersion(); }
        public string GetProductName() { return _Handler.GetProductName(); }
    }
}
