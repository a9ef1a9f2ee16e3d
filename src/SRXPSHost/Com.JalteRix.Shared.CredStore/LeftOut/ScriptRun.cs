/*
 * Declares disposable contexts that convert credential items between CItem and the store's
 * CItemImpl form and look up slots by item or key.
 */
namespace Com.JalteRix.Shared.CredStore
{
    using Com.JalteRix.Util.Windows;
    using System;

    /// <summary>
    /// Adds conversion into the store and slot queries to the conversion out of the store inherited
    /// from IPwdContext.
    /// </summary>
    internal interface ICredContext : IPwdContext, IDisposable
    {
        Com.JalteRix.Util.Windows.CredStore.CItemImpl ConvertToStore(CItem item);
        string GetSlot(CItem item);
        string GetSlot(string key);
        string[] GetSlots();
        string MakeSlotFilter(string slot);
    }

    internal interface IPwdContext : IDisposable
    {
        CItem ConvertFromStore(Com.JalteRix.Util.Windows.CredStore.CItemImpl item);
    }
}
