/*
 * Declares the conversion contract that CStore relies on, which maps items to and from their
 * stored form and names the slots that group stored entries.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using System;

namespace Com.JalteRix.Shared.CredStore
{
    internal interface IPwdContext : IDisposable
    {
        CItem ConvertFromStore(CItemImpl item);
    }

    internal interface ICredContext : IPwdContext
    {
        CItemImpl ConvertToStore(CItem item);
        string GetSlot(CItem item);
        string GetSlot(string key);
        string[] GetSlots();
        string MakeSlotFilter(string slot);
    }
}
