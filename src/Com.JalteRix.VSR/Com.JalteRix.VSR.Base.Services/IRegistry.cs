/*
 * Declares a registry with a registered count and a maximum count, and an extension that adds
 * items and switches them between enabled and disabled.
 */
using System.Collections.Generic;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface IRegistryDisableable<T> : IRegistry<T>
    {
        int GetTotalCount();

        IEnumerable<T> GetEnabledItems();

        int AddItem(T item);

        bool DisableItem(T item);

        bool EnableItem(T item);
    }

    public interface IRegistry<T>
    {
        bool CheckRegistry(T element);
        int GetRegisteredCount();
        int GetMaximumCount();
        List<T> Items { get; }
    }
}
