/*
 * Advances one ball through a time step against the table outline, which is a closed polygon of
 * vertices that Initialize takes from Table.vertexs. runBallCollision asks
 * findTableFistCollisionBall for the earliest hit within the remaining time, moves the ball up to
 * that moment, applies each hit through turnCollision, and repeats on the time left.
 * findFirstCollisionBall tests every edge and every vertex, shrinking its time limit at each
 * earlier hit so only the soonest survives. Hits travel as CollisionData with ballB set to -1 for
 * the table, and turnCollision records results in the shared static collistionCushionList and
 * firstCollistionBall.
 */
using System.Collections;

namespace Game.Engine {
    /// <summary>
    /// Describes one predicted contact: ballA is the moving ball's number, ballB is the struck
    /// ball's number or -1 for an edge or corner, time is when the contact happens, distance holds
    /// the speed at prediction, and x,y give a direction that turnCollision turns into a bounce
    /// angle.
    /// </summary>
    public class CollisionData
    {
        public int ballA;
        public int ballB;
        public double time;
        public double distance;
        public double x;
        public double y;

        public CollisionData(int a = 0, int b = 0, double t = 0, double dis = 0, double x = 0, double y = 0)
        {
            ballA = a;
            ballB = b;
            time = t;
            distance = dis;
            this.x = x;
            this.y = y;
        }
    }

    public class CollisionEngine2 {
        private static ArrayList _vertex;
        private const double GET_TIME = 10;

        public CollisionEngine2() {
        }

        /// <summary>
        /// Indexed by ball number, so any ball number written here must be below 46; turnCollision
        /// stores a ball's own number at its index when that ball hits the table, and Shoot clears
        /// the array back to zeros.
        /// </summary>
        public static int[] collistionCushionList = new int[46];
        /// <summary>
        /// Zero means no ball has been struck since Shoot; once set, it keeps the number of the
        /// first ball struck.
        /// </summary>
        public static int firstCollistionBall = 0;
        /// <summary>
        /// Must run before any collision search, because findFirstCollisionBall reads the vertex
        /// list stored here.
        /// </summary>
        public static void Initialize() {
            _vertex = Table.vertexs;
        }

        public static bool updateAllVelocity(LogicalBall logicBall, double time) {
            LogicalBall _ball = logicBall;
            bool _isRunning = false;
            Collision.updateVelocity(_ball, time);
            return _isRunning;
        }

        public static bool runBallCollision(LogicalBall logicball, double time) {
            LogicalBall _ball = logicball;
            double _time = time;
            bool _isRunning = false;
            // Each pass uses time up to the next table hit; with no hit the whole remainder is
            // used and _time reaches zero. For example, with time 10 and a hit at 4, the ball
            // moves 4, bounces, and the remaining 6 is searched again.
            while (_time > Collision.MIN) {
                double _curTime = _time;
                ArrayList _list = findTableFistCollisionBall(logicball, _time);
                int _count = _list.Count;
                if (_count > 0) {
                    CollisionData _data = (CollisionData)_list[0];
                    _curTime = _data.time;
                }
                // The ball has to reach the contact point before turnCollision changes its
                // velocity, so the bounce starts from the contact position.
                _ball.move(_curTime);
                if (_count > 0) {
                    for (int i = 0; i < _count; i++) {
                        CollisionData _data = (CollisionData)_list[i];
                        turnCollision(logicball, _data);
                    }
                }
                _time -= _curTime;
            }
            // Velocity is updated once for the full time step after all sub-moves, not once per
            // sub-step.
            _isRunning = updateAllVelocity(_ball, time) || _isRunning;
            return _isRunning;
        }

        public static CollisionData findFirstCollisionBall(LogicalBall logicball, double time) {
            LogicalBall _ball = logicball;
            CollisionData _data = null;
            double _time;
            Number2D _corner;
            int i;
            int _length;
            // The limit shrinks at every earlier hit, so later tests only report hits that come
            // before the best found so far.
            double _tmpTime = time;
            i = 0;
            _length = _vertex.Count;
            for (; i < _length; i++) {
                Number2D _sVertex = (Number2D)_vertex[i];
                // The modulo wraps the last vertex back to the first and closes the outline; with
                // 4 vertices, edge 3 runs from vertex 3 to vertex 0.
                Number2D _eVertex = (Number2D)_vertex[(i + 1) % _length];
                _time = Collision.ballLineCollisionTime(_ball, _sVertex, _eVertex, _tmpTime);
                if (_time < _tmpTime) {
                    // For an edge, x,y hold the edge vector; an edge from (0,0) to (100,0) stores
                    // (100,0), a horizontal cushion.
                    _data = new CollisionData(_ball.number, -1, _time, _ball.velocity.modulo, _eVertex.x - _sVertex.x, _eVertex.y - _sVertex.y);
                    _tmpTime = _time;
                }
                // Each vertex is also tested as a point, which catches contacts where the ball
                // meets a vertex rather than the inside of an edge.
                _corner = _vertex[i] as Number2D;
                _time = Collision.ballPointCollisionTime(_ball, _corner, _tmpTime);
                if (_time < _tmpTime) {
                    // Ball position at the contact time, measured relative to the corner.
                    double _xDistance = _ball.position.x + _ball.velocity.x * _time - _corner.x;
                    double _yDistance = _corner.y - (_ball.position.y + _ball.velocity.y * _time);
                    // x,y are (corner.y - ball.y, ball.x - corner.x) at the contact point, which is
                    // perpendicular to the corner-to-ball vector. The corner is therefore bounced
                    // off like a cushion lying along its tangent.
                    _data = new CollisionData(_ball.number, -1, _time, _ball.velocity.modulo, _yDistance, _xDistance);
                    _tmpTime = _time;
                }
            }
            // Null when nothing is hit within time.
            return _data;
        }

        public static void turnCollision(LogicalBall ball, CollisionData data) {
            LogicalBall _ball = ball;
            // The bounce uses the angle of the stored x,y vector, which is either the edge
            // direction or the corner tangent.
            if (data.ballB == -1) {
                Collision.ballLineCollision(_ball, Collision.getAngle(data.x, data.y));
                collistionCushionList[data.ballA] = data.ballA; //台边
            }
            else {
                // Otherwise ballB indexes Table.onTableBalls, and both balls' velocities are
                // resolved together.
                LogicalBall _tmpball = (LogicalBall)Table.onTableBalls[data.ballB];
                Collision.ballBallCollision(_ball, _tmpball);
                if (firstCollistionBall == 0) {
                    firstCollistionBall = data.ballB;
                }
            }
        }

        private static ArrayList allCollisionList = new ArrayList();
        private static ArrayList curTimeCollisionList = new ArrayList();
        /// <summary>
        /// Both lists are replaced on each call, so a list returned earlier is not changed by later
        /// calls. Entries are sorted by ascending time, and only those whose time exactly equals
        /// the earliest are returned, so simultaneous hits are applied together; an empty list
        /// means no hit within time.
        /// </summary>
        public static ArrayList findTableFistCollisionBall(LogicalBall logicBall, double time) {
            LogicalBall _ball = logicBall;
            allCollisionList = new ArrayList();
            curTimeCollisionList = new ArrayList();
            CollisionData _data = findFirstCollisionBall(_ball, time);
            if (_data != null) {
                allCollisionList.Add(_data);
            }

            if (allCollisionList.Count > 0)
            {
                int _all_count = allCollisionList.Count;

                CollisionData _swapData = null;
                for (int i = 0; i < _all_count - 1; i++)
                {
                    for (int j = 0; j < _all_count - i - 1; j++)
                    {
                        CollisionData _first_data = (CollisionData)allCollisionList[j];
                        CollisionData _second_data = (CollisionData)allCollisionList[j + 1];
                        if (_first_data.time > _second_data.time)
                        {
                            _swapData = _first_data;
                            allCollisionList[j] = _second_data;
                            allCollisionList[j + 1] = _swapData;
                        }
                    }
                }

                //计算出第一次碰撞的台边列表
                curTimeCollisionList.Add(allCollisionList[0]);
                for (int l = 1; l < allCollisionList.Count; l++)
                {
                    // The test is exact equality, so times that differ by any rounding amount
                    // count as separate events.
                    if (((CollisionData)allCollisionList[l]).time == ((CollisionData)allCollisionList[0]).time)
                    {
                        curTimeCollisionList.Add(allCollisionList[l]);
                    }
                    else
                    {
                        break;
                    }
                }                
            }            
            return curTimeCollisionList;           
        }
    }
}
