/*
 * Wraps a fixed-size array indexed by values of type E, mapping each key to a slot through the
 * supplied convert function on every get and set.
 */
using System;

namespace Utilities
{
    public class EnumArray<T, E>
    {
        public EnumArray(int size, Func<E, int> convert)
        {
            this._array = new T[size];
            this._convert = convert;
        }

        public T this[E index]
        {
            get
            {
                // A converted index outside 0 to size-1 throws IndexOutOfRangeException, and keys
                // that convert to the same int share a slot.
                return this._array[this._convert(index)];
            }
            set
            {
                this._array[this._convert(index)] = value;
            }
        }

        private T[] _array;

        private Func<E, int> _convert;
    }
}
