namespace Game.Engine {
    public enum GamePlay {
        Eight
    }

    /// <summary>
    /// Lengths are table units (the cushion outline is TABLE_LENGTH x TABLE_WIDTH, centred on
    /// 0,0); time is in seconds, so speeds are units per second.
    /// </summary>
    public static class Config {
        public const double ENGINE_CYCLE_TIME = 0.01;
        public const double BALL_RADIUS = 6;
        public const double TABLE_LENGTH = 500;
        public const double TABLE_WIDTH = 250;
        /// <summary>
        /// Rolling friction: speed lost per second.
        /// </summary>
        public const double FRICTION = 150;

        /// <summary>
        /// Eight-ball is the only game, and the constants above are its values.
        /// </summary>
        public static void Initialize(GamePlay game) {
        }
    }
}
