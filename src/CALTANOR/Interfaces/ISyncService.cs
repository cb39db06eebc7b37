/*
 * Generic sync contract. Push sends one item, Pull delivers items through a callback, and
 * TriggerSyncData takes a whole list.
 */
using System.Collections.Generic;
using CALTANOR.Entities.Interfaces;
using System;

namespace CALTANOR.Interfaces
{
    public interface ISyncService<TData> where TData : class
    {
        void Push(TData data);
        void Pull(Action<TData> data);
        void TriggerSyncData(List<TData> list);
    }
}
