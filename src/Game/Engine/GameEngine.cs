/*
 * Drives the game-wide physics state through static members. Initialize sets the game type,
 * prepares Config, Table and ResetBall, and creates two scratch balls for aiming. Shoot loads the
 * guide ball's velocity and w, clears the per-shot hit records and starts the simulation. Running
 * is then called with elapsed time and advances the collision engine in fixed steps until it
 * reports no motion. UpdateAim traces the guide ball's path toward a pointer position and fills
 * the public Number2D fields with the end points of the aim guides.
 */
using UnityEngine;

namespace Game.Engine {
    public class GameEngine {
        /// <summary>
        /// True from Shoot until a step of the collision engine reports that the balls have
        /// stopped.
        /// </summary>
        private static bool _isRunning;
        /// <summary>
        /// Elapsed time not yet used by a fixed step; it carries over between Running calls.
        /// </summary>
        private static double _time;

        private static GamePlay _gamePlay;
        public static GamePlay gamePlay {
            get { return _gamePlay; }
        }

        public GameEngine() {
        }

        public static void Initialize(GamePlay game = GamePlay.Eight) {
            _isRunning = false;
            _time = 0.0;

            _gamePlay = game;
            // Config gets the game type first, before Table and ResetBall are set up.
            Config.Initialize(_gamePlay);
            Table.Initialize();
            ResetBall.Initialize();

            // Creates the scratch balls that UpdateAim uses, so UpdateAim must be called after
            // Initialize.
            InitAim();
        }

        public static void Reset(bool isPutBall = false) {
            _isRunning = false;
            _time = 0.0;
            Table.replay(isPutBall);
        }

        public static bool Running(double time) {
            if (_isRunning) {
                _time += time;
                // Steps have a fixed length: with a cycle of 10 and 25 accumulated, two steps run
                // and 5 carries over. The comparison is strict, so exactly one cycle's worth waits
                // for more time.
                while (_time > Config.ENGINE_CYCLE_TIME) {
                    _isRunning = CollisionEngine.runBallCollision(Config.ENGINE_CYCLE_TIME);
                    // Table.hasBallMoveOnTable mirrors the result of the latest step.
                    Table.hasBallMoveOnTable = _isRunning;
                    _time -= Config.ENGINE_CYCLE_TIME;
                }

                // Once motion stops, leftover time is discarded so the next shot starts from zero.
                if (!_isRunning) {
                    _time = 0.0;
                }
            }
            return _isRunning;
        }

        public static LogicalBall aimBall;
        public static void Shoot(Number3D force, Number3D point) {
            Debug.Log("force:" + force.toString() + ",  point:" + point.toString());
            SoundHelper.PlaySound("shoot_ball_snd", 1f);
            // Only the x and y of force set the velocity; all three components of point go into w.
            Table.guideBall.velocity.x = force.x;
            Table.guideBall.velocity.y = force.y;
            Table.guideBall.w.x = point.x;
            Table.guideBall.w.y = point.y;
            Table.guideBall.w.z = point.z;
            // The per-shot hit records are cleared before motion starts, so they describe only
            // this shot.
            CollisionEngine.firstCollistionBall = 0;
            CollisionEngine.collistionSideNum = 0;
            System.Array.Clear(CollisionEngine.collistionCushionList, 0, CollisionEngine.collistionCushionList.Length);
            _isRunning = true;
        }

        private static LogicalBall targetBall;
        private static LogicalBall cueBall;

        public static Number2D startPos = new Number2D(0, 0);
        public static Number2D endPos = new Number2D(0, 0);
        public static Number2D endBallPos = new Number2D(0, 0);
        public static Number2D velocityStartPosA = new Number2D(0, 0);
        public static Number2D velocityStartPosB = new Number2D(0, 0);
        public static Number2D velocityEndPosA = new Number2D(0, 0);
        public static Number2D velocityEndPosB = new Number2D(0, 0);
        private static Number2D posB = new Number2D(0, 0);
        private static readonly int PER = 250;
        private static readonly int ADD = 25;

        private static void InitAim() {
            targetBall = new LogicalBall(Config.BALL_RADIUS);
            cueBall = new LogicalBall(Config.BALL_RADIUS);
        }

        /// <summary>
        /// The direction runs from the guide ball to (mouseX, mouseY) and is normalised to unit
        /// length, so a collision time equals the distance travelled along the aim line.
        /// </summary>
        public static void UpdateAim(float mouseX = 0, float mouseY = 0, double extLen = 0) {
            targetBall.init();
            cueBall.init();
            int guideLength = 0;
            // Stays null unless the aim line first meets another ball.
            aimBall = null;
            startPos.x = Table.guideBall.position.x;
            startPos.y = Table.guideBall.position.y;
            Table.guideBall.velocity.x = mouseX - Table.guideBall.position.x;
            Table.guideBall.velocity.y = mouseY - Table.guideBall.position.y;
            Table.guideBall.velocity.normalise();
            // With an infinite limit, the search runs until the first thing hit.
            CollisionData data = CollisionEngine.findFirstCollisionBall(Table.guideBall, double.PositiveInfinity);
            if (data != null) {
                endBallPos.x = Table.guideBall.position.x + Table.guideBall.velocity.x * data.time;
                endBallPos.y = Table.guideBall.position.y + Table.guideBall.velocity.y * data.time;
                // endPos lies three units past the contact centre along the aim.
                endPos.x = endBallPos.x + Table.guideBall.velocity.x * 3.0;
                endPos.y = endBallPos.y + Table.guideBall.velocity.y * 3.0;
                // Only a ball hit builds the two deflection guides; a table hit leaves just
                // startPos, endBallPos and endPos.
                if (data.ballB != -1) {
                    LogicalBall ball = (LogicalBall)Table.onTableBalls[data.ballA];
                    LogicalBall target = (LogicalBall)Table.onTableBalls[data.ballB];
                    posB.x = target.position.x;
                    posB.y = target.position.y;
                    targetBall.position.x = target.position.x;
                    targetBall.position.y = target.position.y;
                    // The scratch copies are collided instead of the real balls, so the balls on
                    // the table keep their velocities.
                    cueBall.velocity.x = Table.guideBall.velocity.x;
                    cueBall.velocity.y = Table.guideBall.velocity.y;
                    cueBall.position.x = endBallPos.x;
                    cueBall.position.y = endBallPos.y;
                    Collision.ballBallCollision(cueBall, targetBall);
                    double _diff_velx = ball.velocity.x - target.velocity.x;
                    double _diff_vely = ball.velocity.y - target.velocity.y;
                    // The length grows as the real balls' relative speed falls: extLen+35 at
                    // relative speed 0 and extLen+25 at 250 or more; relative speed 125 with
                    // extLen 0 gives 5+25=30.
                    guideLength = (int)(extLen + 10.0 * System.Math.Max(PER - System.Math.Sqrt(_diff_velx * _diff_velx + _diff_vely * _diff_vely), 0.0) / PER) + ADD;
                    data = CollisionEngine.findFirstCollisionTable(targetBall, guideLength, double.PositiveInfinity);
                    // Each guide is cut short at its first table hit when that hit comes before
                    // guideLength.
                    if (data != null && data.time < guideLength) {
                        // Scaling the post-collision velocity turns it into the guide's offset
                        // from its start point.
                        targetBall.velocity.multiplyEq(data.time);
                    }
                    else {
                        targetBall.velocity.multiplyEq(guideLength);
                    }
                    // Same formula, but the speed term is truncated before extLen is added: with
                    // extLen 0.6 and a term of 9.6 this gives 34, where the earlier line gave 35.
                    guideLength = (int)(extLen + (int)(10.0 * System.Math.Max(PER - System.Math.Sqrt(_diff_velx * _diff_velx + _diff_vely * _diff_vely), 0.0) / PER)) + ADD;
                    data = CollisionEngine.findFirstCollisionTable(cueBall, guideLength, double.PositiveInfinity);
                    if (data != null && data.time < guideLength) {
                        cueBall.velocity.multiplyEq(data.time);
                    }
                    else {
                        cueBall.velocity.multiplyEq(guideLength);
                    }
                    velocityEndPosA.x = endBallPos.x + cueBall.velocity.x;
                    velocityEndPosA.y = endBallPos.y + cueBall.velocity.y;
                    velocityEndPosB.x = posB.x + targetBall.velocity.x;
                    velocityEndPosB.y = posB.y + targetBall.velocity.y;
                    // The end points are already fixed, so both velocities are now reduced to unit
                    // direction for placing the start points.
                    cueBall.velocity.normalise();
                    targetBall.velocity.normalise();
                    velocityStartPosA.x = endBallPos.x;
                    velocityStartPosA.y = endBallPos.y;
                    // The target guide starts one radius behind the target's centre, opposite its
                    // new direction.
                    velocityStartPosB.x = posB.x - targetBall.velocity.x * targetBall.radius;
                    velocityStartPosB.y = posB.y - targetBall.velocity.y * targetBall.radius;
                    // Set last, which marks that the guide fields now describe a ball hit.
                    aimBall = target;
                }
            }
        }
    }
}
