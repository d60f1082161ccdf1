using DalleNor.Interface;

namespace Example
{
    /// <summary>
    /// The example entity.
    /// </summary>
    public class Item : DataClass
    {
        public string Name { get; set; }

        public int Price { get; set; }
    }
}
