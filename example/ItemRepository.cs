/*
 * Item's repository: inherits BaseRepository's behaviour for Item and adds nothing.
 */
using DalleNor.Repository;

namespace Example
{
    public class ItemRepository : BaseRepository<Item>
    {
    }
}
