/*
 * Declares browser history as a prepare/save sync manager over a list of entries. Each entry has a
 * URL, visit time, visit count and load result, and Add takes the title, URL and visit time.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IBrowserHistoryManager : IMobilePrepareSaveSync
    {
        IBrowserHistoryList Histories { get; }
    }

    public interface IBrowserHistoryList : IMobileList<IBrowserHistory>
    {
        IBrowserHistory Add(string title, string url, DateTime visitTime);
    }

    public interface IBrowserHistory : IRenamableTitledObject
    {
        int Id { get; }
        string Url { get; }
        DateTime VisitTime { get; }
        int VisitCount { get; }
        bool LoadSuccessful { get; }
    }
}
