/*
 * Pairs a distance with a time; the distance is fixed at construction, while the time can be
 * changed later.
 */
namespace Game.Engine {
    public class CollisionPoint {
        private double _distance;
        private double _time;

        public CollisionPoint(double distance, double time) {
            _distance = distance;
            _time = time;
        }

        public double dist {
            get { return _distance; }
        }

        public double time {
            get { return _time; }
            set { _time = value; }
        }
    }
}
