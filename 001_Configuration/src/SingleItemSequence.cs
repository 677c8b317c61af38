using System.Collections;
using System.Collections.Generic;

namespace Configuration
{
    internal sealed class SingleItemSequence<T> : IEnumerable<T>
    {
        private readonly T item;

        public SingleItemSequence(T item)
        {
            this.item = item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            yield return item;
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
