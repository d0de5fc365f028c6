/*
 * Holds one shared static flag, useDEGREES, which starts as false.
 */
namespace Game.Engine {
    public class Common {
        public Common() {
        }

        public static bool useDEGREES = false;
    }
}
