/*
 * Holds six values of one type T as X, Y, Z, A, B and C; the constructor sets all six, and each
 * stays settable.
 */
namespace Trg0314
{
    public class Position<T>
    {
        public T X { get; set; }
        public T Y { get; set; }
        public T Z { get; set; }
        public T A { get; set; }
        public T B { get; set; }
        public T C { get; set; }

        public Position(T x, T y, T z, T a, T b, T c)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.A = a;
            this.B = b;
            this.C = c;
        }
    }
}
