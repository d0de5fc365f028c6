using System;

namespace Game.Engine {
    public static class Collision {
        /// <summary>
        /// Time steps at or below this are not simulated.
        /// </summary>
        public const double MIN = 1e-9;
        /// <summary>
        /// Closing speeds at or below this count as not closing, so rounding left over from a
        /// bounce cannot bring the same hit back at time 0 for ever.
        /// </summary>
        private const double SLOW = 1e-9;

        /// <summary>
        /// Rolling friction: the speed drops by Config.FRICTION per unit of time and stops at
        /// exactly zero.
        /// </summary>
        public static void updateVelocity(LogicalBall ball, double time) {
            double speed = ball.velocity.modulo;
            double loss = Config.FRICTION * time;
            if (speed <= loss) {
                ball.velocity.x = ball.velocity.y = 0;
            }
            else {
                ball.velocity.multiplyEq(1 - loss / speed);
            }
        }

        /// <summary>
        /// Time until the ball touches the segment start-end from the side it is on; maxTime when
        /// it moves away, parallel (or closes at SLOW or less), or past an end (ends are corners:
        /// ballPointCollisionTime). Already touching and closing gives 0.
        /// </summary>
        public static double ballLineCollisionTime(LogicalBall ball, Number2D start, Number2D end, double maxTime) {
            double ex = end.x - start.x;
            double ey = end.y - start.y;
            double len = Math.Sqrt(ex * ex + ey * ey);
            double px = ball.position.x - start.x;
            double py = ball.position.y - start.y;
            // Signed distance from the line and the velocity towards that side.
            double d = (ex * py - ey * px) / len;
            double vn = (ex * ball.velocity.y - ey * ball.velocity.x) / len;
            if (vn * Math.Sign(d) >= -SLOW) {
                return maxTime;
            }
            double t = Math.Max(Math.Abs(d) - ball.radius, 0) / Math.Abs(vn);
            // Where along the segment the ball touches.
            double s = (ex * (px + ball.velocity.x * t) + ey * (py + ball.velocity.y * t)) / len;
            return t < maxTime && s >= 0 && s <= len ? t : maxTime;
        }

        public static double ballPointCollisionTime(LogicalBall ball, Number2D point, double maxTime) {
            return circleTime(ball.position.x - point.x, ball.position.y - point.y, ball.velocity.x, ball.velocity.y, ball.radius, maxTime);
        }

        internal static double ballBallCollisionTime(LogicalBall a, LogicalBall b, double maxTime) {
            return circleTime(a.position.x - b.position.x, a.position.y - b.position.y,
                a.velocity.x - b.velocity.x, a.velocity.y - b.velocity.y, a.radius + b.radius, maxTime);
        }

        /// <summary>
        /// Time until a point at (dx, dy) moving at (vx, vy) comes within r of the origin; maxTime
        /// when it does not close in (faster than SLOW) within maxTime, 0 when already within r
        /// and closing.
        /// </summary>
        private static double circleTime(double dx, double dy, double vx, double vy, double r, double maxTime) {
            double b = dx * vx + dy * vy;
            if (b >= -SLOW * Math.Sqrt(dx * dx + dy * dy)) {
                return maxTime;
            }
            double c = dx * dx + dy * dy - r * r;
            if (c <= 0) {
                return 0;
            }
            double disc = b * b - (vx * vx + vy * vy) * c;
            if (disc < 0) {
                return maxTime;
            }
            // The smaller root, in the form that does not lose precision.
            double t = c / (Math.Sqrt(disc) - b);
            return t < maxTime ? t : maxTime;
        }

        /// <summary>
        /// Reflects the velocity about a line at that angle (degrees when Common.useDEGREES, else
        /// radians, as getAngle gives).
        /// </summary>
        public static void ballLineCollision(LogicalBall ball, double angle) {
            double rad = Common.useDEGREES ? angle * Math.PI / 180 : angle;
            double ux = Math.Cos(rad);
            double uy = Math.Sin(rad);
            double along = 2 * (ball.velocity.x * ux + ball.velocity.y * uy);
            ball.velocity.x = along * ux - ball.velocity.x;
            ball.velocity.y = along * uy - ball.velocity.y;
        }

        public static double getAngle(double x, double y) {
            double rad = Math.Atan2(y, x);
            return Common.useDEGREES ? rad * 180 / Math.PI : rad;
        }

        /// <summary>
        /// Equal masses, elastic: the velocity components along the centre line are exchanged.
        /// </summary>
        public static void ballBallCollision(LogicalBall a, LogicalBall b) {
            double nx = b.position.x - a.position.x;
            double ny = b.position.y - a.position.y;
            double len = Math.Sqrt(nx * nx + ny * ny);
            nx /= len;
            ny /= len;
            double p = (b.velocity.x - a.velocity.x) * nx + (b.velocity.y - a.velocity.y) * ny;
            a.velocity.x += p * nx;
            a.velocity.y += p * ny;
            b.velocity.x -= p * nx;
            b.velocity.y -= p * ny;
        }
    }
}
