using System;

namespace CommonUtilities
{
    /// <summary>
    /// Robot point: position {X, Y, Z} and orientation {A, B, C}, accessible also by index 0..5
    /// </summary>
    public class OrientedPoint
    {
        /// <summary>
        /// The indexer order is X, Y, Z, A, B, C.
        /// </summary>
        public float X, Y, Z, A, B, C;

        public OrientedPoint()
        {
        }

        /// <summary>
        /// takes the coordinates in order X, Y, Z, A, B, C; missing ones stay 0, extra ones are ignored
        /// </summary>
        public OrientedPoint( params float[] coordinates )
        {
            // A null array leaves all six values at 0.
            if ( coordinates == null )
                return;
            for ( int i = 0 ; i < Math.Min( coordinates.Length, 6 ) ; i++ )
                this[ i ] = coordinates[ i ];
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        public OrientedPoint( OrientedPoint pointFrom )
        {
            // A null source gives an all-zero point instead of throwing.
            if ( pointFrom == null )
                return;
            // Goes through the virtual indexer, so a derived override runs here before the derived
            // constructor body has run.
            for ( int i = 0 ; i < 6 ; i++ )
                this[ i ] = pointFrom[ i ];
        }

        /// <summary>
        /// accesses X, Y, Z, A, B, C with indexes 0..5
        /// </summary>
        public virtual float this[ int i ]
        {
            get
            {
                switch ( i )
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    case 3: return A;
                    case 4: return B;
                    case 5: return C;
                    default: throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch ( i )
                {
                    case 0: X = value; return;
                    case 1: Y = value; return;
                    case 2: Z = value; return;
                    case 3: A = value; return;
                    case 4: B = value; return;
                    case 5: C = value; return;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// OrientedPointID does not override this, so copying one yields a plain OrientedPoint
        /// without ID.
        /// </summary>
        public virtual OrientedPoint DeepCopy()
        {
            return new OrientedPoint( this );
        }

        /// <summary>
        /// euclidean distance between the positions {X, Y, Z} of two points, the orientation is not taken into account
        /// </summary>
        public float Distance( OrientedPoint point )
        {
            // E.g. (0,0,0) to (3,4,0) gives 5. A null point throws.
            float dx = point.X - X, dy = point.Y - Y, dz = point.Z - Z;
            return (float)Math.Sqrt( dx * dx + dy * dy + dz * dz );
        }

        /// <summary>
        /// true when both position and orientation are the same
        /// </summary>
        public bool IsEqualTo( OrientedPoint point )
        {
            // Exact float comparison with no tolerance, so a NaN coordinate never compares equal.
            // A null point gives false.
            return point != null && X == point.X && Y == point.Y && Z == point.Z && A == point.A && B == point.B && C == point.C;
        }
    }

    /// <summary>
    /// Robot point with an identifier
    /// </summary>
    public class OrientedPointID : OrientedPoint
    {
        /// <summary>
        /// ID is not compared by IsEqualTo.
        /// </summary>
        public long ID;
    }
}
