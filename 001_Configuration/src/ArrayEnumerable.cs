using System.Collections;
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class ArrayEnumerable<T> : IEnumerable<T>
    {
        private readonly T[] items;

        public ArrayEnumerable(T[] items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
