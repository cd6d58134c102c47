/*
 * Holds two values of any two types, set in the constructor and only readable from outside the
 * class.
 */
namespace BraviNo.CS.CyvaTor.Common
{
    public class Pair<A, B>
    {
        public A First { get; private set; }
        public B Second { get; private set; }

        public Pair(A first, B second)
        {
            First = first;
            Second = second;
        }
    }
}
