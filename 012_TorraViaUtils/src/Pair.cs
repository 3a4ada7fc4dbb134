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
        /// Equality compares both values, but the hash stays reference based, so equal pairs can
        /// hash differently in dictionaries and sets.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj != null && obj.GetType() == typeof(Pair<T, R>))
            {
                Pair<T, R> p = obj as Pair<T, R>;
                // A null value1 or value2 in the other pair throws here.
                return p.value1.Equals(this.value1) && p.value2.Equals(this.value2);
            }
            else
            {
                return base.Equals(obj);
            }
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
