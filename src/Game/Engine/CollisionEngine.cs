using System.Collections;

namespace Game.Engine {
    /// <summary>
    /// CollisionEngine2 for every ball on the table at once, with ball-ball hits.
    /// </summary>
    public static class CollisionEngine {
        /// <summary>
        /// The first object ball the cue ball hits in a shot; 0 until then.
        /// </summary>
        public static int firstCollistionBall = 0;
        /// <summary>
        /// Cushion hits in a shot, every ball counted.
        /// </summary>
        public static int collistionSideNum = 0;
        public static int[] collistionCushionList = new int[46];

        /// <summary>
        /// Moves all balls to the earliest hit within the remaining time, resolves it, and repeats;
        /// then friction over the whole time. Returns whether any ball still moves.
        /// </summary>
        public static bool runBallCollision(double time) {
            ArrayList balls = Table.onTableBalls;
            double left = time;
            while (left > Collision.MIN) {
                CollisionData first = null;
                foreach (LogicalBall ball in balls) {
                    if (ball.velocity.modulo > 0) {
                        // Only a hit earlier than the one already found is returned.
                        first = findFirstCollisionBall(ball, first == null ? left : first.time) ?? first;
                    }
                }
                double step = first == null ? left : first.time;
                foreach (LogicalBall ball in balls) {
                    ball.move(step);
                }
                if (first != null) {
                    turnCollision(first);
                }
                left -= step;
            }
            bool moving = false;
            foreach (LogicalBall ball in balls) {
                Collision.updateVelocity(ball, time);
                moving = moving || ball.velocity.modulo > 0;
            }
            return moving;
        }

        private static void turnCollision(CollisionData data) {
            LogicalBall ball = (LogicalBall)Table.onTableBalls[data.ballA];
            if (data.ballB == -1) {
                Collision.ballLineCollision(ball, Collision.getAngle(data.x, data.y));
                collistionCushionList[data.ballA] = data.ballA;
                collistionSideNum++;
            }
            else {
                Collision.ballBallCollision(ball, (LogicalBall)Table.onTableBalls[data.ballB]);
                if (firstCollistionBall == 0 && (data.ballA == 0 || data.ballB == 0)) {
                    firstCollistionBall = data.ballA + data.ballB;
                }
            }
        }

        /// <summary>
        /// The earliest hit before time: a cushion or corner (ballB -1, as CollisionEngine2 gives)
        /// or another ball on the table (ballB its number); null when none.
        /// </summary>
        public static CollisionData findFirstCollisionBall(LogicalBall ball, double time) {
            CollisionData data = CollisionEngine2.findFirstCollisionBall(ball, time);
            foreach (LogicalBall other in Table.onTableBalls) {
                double limit = data == null ? time : data.time;
                double t = other == ball ? limit : Collision.ballBallCollisionTime(ball, other, limit);
                if (t < limit) {
                    data = new CollisionData(ball.number, other.number, t, ball.velocity.modulo);
                }
            }
            return data;
        }

        /// <summary>
        /// The first cushion or corner hit within length (and time), or null.
        /// </summary>
        public static CollisionData findFirstCollisionTable(LogicalBall ball, int length, double time) {
            return CollisionEngine2.findFirstCollisionBall(ball, System.Math.Min(length, time));
        }
    }
}
