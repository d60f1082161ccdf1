/*
 * Declares async add, update and remove collection events that take entity IDs plus a class name
 * and return bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalleNor.Interface
{
    public interface ISignalRServerEvent
    {
        Task<bool> CollectionAdd(List<string> idList, string className);
        Task<bool> CollectionUpdate(List<string> idList, string className);
        Task<bool> CollectionRemove(List<string> idList, string className);
    }
}
