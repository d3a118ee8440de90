/*
 * Holds two values of independent types behind plain get/set properties, with no checks on either.
 */
using System;

namespace GeneralTools
{
    /// <summary>
    /// Marked Serializable, so it goes through .NET serialization when T and K are serializable
    /// too.
    /// </summary>
    [Serializable()]
    public class Pair<T, K>
    {
        private T firstValue;
        private K secondValue;

        public T FirstValue
        {
            get
            {
                return firstValue;
            }
            set
            {
                firstValue = value;
            }
        }

        public K SecondValue
        {
            get
            {
                return secondValue;
            }
            set
            {
                secondValue = value;
            }
        }

        public Pair(T firstValue, K secondValue)
        {
            this.firstValue = firstValue;
            this.secondValue = secondValue;
        }

    }
}
