/*
 * Binds the generic Web API controller to Item, giving it an ItemRepository for storage.
 */
using DalleNor.WebApi;

namespace Example
{
    /// <summary>
    /// Serves api/KSDW/Item/{action}/{id}.
    /// </summary>
    public class ItemController : BaseWebApiWrapperController<Item>
    {
        public ItemController()
        {
            this.repository = new ItemRepository();
        }
    }
}
