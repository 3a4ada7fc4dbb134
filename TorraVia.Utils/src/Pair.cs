namespace TorraVia.Utils
{
    public class Pair<T, R>
    {
        public T value1;
        public R value2;
        public Pair(T value1, R value2)
        {
            this.value1 = value1;
            this.value2 = value2;
        }
        /// <summary>
        /// Equality compares both values, and the hash is built from both values, so equal pairs
        /// hash the same in dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(Pair<T, R>))
            {
                Pair<T, R> p = obj as Pair<T, R>;
                // A null value1 or value2 in either pair compares without throwing.
                return object.Equals(p.value1, this.value1) && object.Equals(p.value2, this.value2);
            }
            else
            {
                return base.Equals(obj);
            }
        }
        public override int GetHashCode()
        {
            int h1 = value1 == null ? 0 : value1.GetHashCode();
            int h2 = value2 == null ? 0 : value2.GetHashCode();
            return unchecked(h1 * 31 + h2);
        }
    }
}
