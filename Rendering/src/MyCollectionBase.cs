/*
 * Typed wrapper over CollectionBase that stores T items and finds them by position or by Name.
 */
using System.Collections;

namespace Rendering
{
    public class MyCollectionBase<T> : CollectionBase where T : IItemBase
    {
        // Readonly properties
        public T this[int index] => (T)List[index];

        public T this[string name]
        {
            get
            {
                // Scans in order and returns the first match, so a later item with a duplicate
                // Name is never found.
                foreach (T item in List)
                    if (item.Name == name)
                        return item;

                throw new System.Exception("Index out of bounds.");
            }
        }

        // Methods
        public int Add(T value) => List.Add(value);
    }
}
