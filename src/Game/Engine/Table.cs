using System;
using System.Collections;

namespace Game.Engine {
    public static class Table {
        /// <summary>
        /// Cushion outline (a rectangle; pockets are not modelled).
        /// </summary>
        public static ArrayList vertexs;
        /// <summary>
        /// Indexed by ball number: 0 is the cue ball, 1..15 the racked balls.
        /// </summary>
        public static ArrayList onTableBalls;
        public static bool hasBallMoveOnTable;

        /// <summary>
        /// Rack order, apex first, row by row, with the 8 in the middle of the third row.
        /// </summary>
        private static readonly int[] RACK = { 1, 9, 2, 10, 8, 3, 11, 7, 14, 4, 5, 13, 15, 6, 12 };

        public static LogicalBall guideBall {
            get { return (LogicalBall)onTableBalls[0]; }
        }

        public static void Initialize() {
            double x = Config.TABLE_LENGTH / 2;
            double y = Config.TABLE_WIDTH / 2;
            vertexs = new ArrayList { new Number2D(-x, -y), new Number2D(x, -y), new Number2D(x, y), new Number2D(-x, y) };
            onTableBalls = new ArrayList();
            for (int i = 0; i <= RACK.Length; i++) {
                onTableBalls.Add(new LogicalBall(Config.BALL_RADIUS) { number = i });
            }
            replay(false);
            CollisionEngine2.Initialize();
        }

        /// <summary>
        /// Every ball back to its start at rest: the cue ball on the head spot, the rest racked in
        /// a touching triangle from the foot spot. The cue ball starts on the head spot either way.
        /// </summary>
        public static void replay(bool isPutBall) {
            double r = Config.BALL_RADIUS;
            guideBall.init();
            guideBall.position.x = -Config.TABLE_LENGTH / 4;
            int n = 0;
            for (int row = 0; row < 5; row++) {
                for (int i = 0; i <= row; i++) {
                    LogicalBall ball = (LogicalBall)onTableBalls[RACK[n++]];
                    ball.init();
                    ball.position.x = Config.TABLE_LENGTH / 4 + row * r * Math.Sqrt(3);
                    ball.position.y = (2 * i - row) * r;
                }
            }
            hasBallMoveOnTable = false;
        }
    }

    public static class ResetBall {
        /// <summary>
        /// Nothing to prepare: balls are only re-spotted by Table.replay, as potting is not
        /// modelled.
        /// </summary>
        public static void Initialize() {
        }
    }
}
