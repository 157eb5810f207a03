using System.Runtime.Serialization;

namespace Brarovo.Framework.Common
{
    /// <summary>
    /// Two typed values kept together.
    /// </summary>
    public class Pair<T1, T2>
    {
        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }

        public T1 First { get; private set; }

        public T2 Second { get; private set; }
    }

    /// <summary>
    /// Two untyped values kept together. Equal pairs hold equal values, so a pair can key a
    /// dictionary, as the licence server's restrictions state does.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class Pair
    {
        public Pair(object first, object second)
        {
            First = first;
            Second = second;
        }

        [DataMember]
        public object First { get; private set; }

        [DataMember]
        public object Second { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as Pair;
            return other != null && Equals(First, other.First) && Equals(Second, other.Second);
        }

        public override int GetHashCode()
        {
            return (First == null ? 0 : First.GetHashCode() * 397) ^ (Second == null ? 0 : Second.GetHashCode());
        }
    }

    public static class Tuples
    {
        public static Pair<T1, T2> Pair<T1, T2>(T1 first, T2 second)
        {
            return new Pair<T1, T2>(first, second);
        }
    }
}
