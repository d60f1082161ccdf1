/*
 * Declares add, update and remove collection notifications, each taking entity IDs; only removal
 * is synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleNor.Interface
{
    public interface ISignalREventCommand
    {
        Task AddToCollectionSignalREvent(List<string> id);
        Task UpdateCollectionSignalREvent(List<string> id);
        void RemoveFromCollectionSignalREvent(List<string> id);
    }
}
