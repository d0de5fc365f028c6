namespace Game.Engine {
    public class LogicalBall {
        public readonly Number2D position = new Number2D(0, 0);
        public readonly Number2D velocity = new Number2D(0, 0);
        /// <summary>
        /// Spin, set from the cue's hit point.
        /// </summary>
        public readonly Number3D w = new Number3D();
        public readonly double radius;
        /// <summary>
        /// Index in Table.onTableBalls; 0 is the cue ball.
        /// </summary>
        public int number;

        public LogicalBall(double radius) {
            this.radius = radius;
        }

        public void init() {
            position.x = position.y = 0;
            velocity.x = velocity.y = 0;
            w.x = w.y = w.z = 0;
        }

        public void move(double time) {
            position.x += velocity.x * time;
            position.y += velocity.y * time;
        }
    }
}
