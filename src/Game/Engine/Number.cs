/*
 * Small mutable double vectors: Number2D measures its length and scales itself in place, and
 * Number3D only holds three values and prints them.
 */
namespace Game.Engine {
    public class Number2D {
        public double x;
        public double y;

        public Number2D(double x, double y) {
            this.x = x;
            this.y = y;
        }

        public double modulo {
            get { return System.Math.Sqrt(x * x + y * y); }
        }

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public void normalise() {
            double len = modulo;
            if (len > 0) {
                // Scales by 1/len, so (3, 4) with modulo 5 becomes (0.6, 0.8).
                multiplyEq(1.0 / len);
            }
        }

        public void multiplyEq(double s) {
            x *= s;
            y *= s;
        }
    }

    public class Number3D {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// This is a plain method, not an override of ToString, so string conversion of a Number3D
        /// does not call it.
        /// </summary>
        public string toString() {
            return "(" + x + ", " + y + ", " + z + ")";
        }
    }
}
