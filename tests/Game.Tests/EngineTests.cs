/*
 * Drives the billiards engine through its static entry points and checks physics results against
 * exact numbers. The first test starts the app and racks sixteen balls for eight-ball. It then
 * shoots, runs frames until every ball rests, and resets. The other tests call GameEngine,
 * CollisionEngine2 and Collision directly with hand-built balls. All of them share static state
 * such as the table, the collision counters and Common.useDEGREES, so the engine tests begin with
 * GameEngine.Initialize and the flag test restores its global in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Engine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineTests : AppTest
    {
        /// <summary>
        /// Builds a ball of the configured radius at (x, y) with velocity (vx, vy); the tests below
        /// show that radius is 6, because contact happens one diameter of 12 apart.
        /// </summary>
        static LogicalBall Ball(double x, double y, double vx, double vy, int number = 0)
        {
            var ball = new LogicalBall(Config.BALL_RADIUS) { number = number };
            ball.position.x = x;
            ball.position.y = y;
            ball.velocity.x = vx;
            ball.velocity.y = vy;
            return ball;
        }

        /// <summary>
        /// Compares both coordinates to the given number of decimal places; 9 suits exact analytic
        /// results, and callers pass 4 where a float input limits accuracy.
        /// </summary>
        static void AssertAt(double x, double y, Number2D p, int precision = 9)
        {
            Assert.Equal(x, p.x, precision);
            Assert.Equal(y, p.y, precision);
        }

        /// <summary>
        /// Copies the table's ball collection into a list. Index order is what the tests rely on: 0
        /// is the ball aiming starts from at (-125, 0), 1 is the apex at (125, 0), and 8 sits two
        /// rows behind at 125 + 2·(12·√3/2).
        /// </summary>
        static List<LogicalBall> Balls()
        {
            return Table.onTableBalls.Cast<LogicalBall>().ToList();
        }

        [Fact]
        public void ShotRunsThroughBallManagerUntilEveryBallRests()
        {
            StartApp();
            GameEngine.Initialize();
            List<LogicalBall> balls = Balls();
            Assert.Equal(GamePlay.Eight, GameEngine.gamePlay);
            Assert.Equal(16, balls.Count);
            AssertAt(-125, 0, balls[0].position);
            AssertAt(125, 0, balls[1].position);
            AssertAt(125 + 12 * Math.Sqrt(3), 0, balls[8].position);
            Assert.All(balls, b => Assert.Equal(0, b.velocity.modulo));

            // Seeds the collision counters with nonzero values so the assertions below prove that
            // Shoot clears them.
            CollisionEngine.firstCollistionBall = 9;
            CollisionEngine.collistionSideNum = 4;
            CollisionEngine.collistionCushionList[5] = 5;
            EngineLoop.playedClips.Clear();
            // A shot of 800 along +x; Shoot plays exactly one clip and zeroes the first-hit ball,
            // the side count and every cushion slot.
            GameEngine.Shoot(new Number3D { x = 800 }, new Number3D());
            Assert.Equal(new[] { "shoot_ball_snd" }, EngineLoop.playedClips);
            Assert.Equal(0, CollisionEngine.firstCollistionBall);
            Assert.Equal(0, CollisionEngine.collistionSideNum);
            Assert.All(CollisionEngine.collistionCushionList, n => Assert.Equal(0, n));

            // A single frame must already move the cue ball; RunUntil then keeps framing, within a
            // limit of 10, until every speed is exactly zero.
            EngineLoop.Frame();
            Assert.True(balls[0].position.x > -125);
            Assert.True(EngineLoop.RunUntil(() => balls.All(b => b.velocity.modulo == 0), 10f));
            Assert.False(GameEngine.Running(EngineLoop.frameTime));
            Assert.False(Table.hasBallMoveOnTable);
            // The straight shot first strikes ball 1. Each cushion slot i ends up holding either 0
            // or its own index i, so the list marks which cushions were touched.
            Assert.Equal(1, CollisionEngine.firstCollistionBall);
            Assert.True(CollisionEngine.collistionSideNum > 0);
            Assert.Contains(CollisionEngine.collistionCushionList, n => n > 0);
            for (int i = 0; i < CollisionEngine.collistionCushionList.Length; i++)
            {
                Assert.Contains(CollisionEngine.collistionCushionList[i], new[] { 0, i });
            }
            // Every centre stays within ±244 by ±119, the range in which a ball of radius 6 stays
            // off the cushions.
            Assert.All(balls, b => Assert.True(Math.Abs(b.position.x) <= 244 + 1e-6 && Math.Abs(b.position.y) <= 119 + 1e-6));

            GameEngine.Reset();
            AssertAt(-125, 0, balls[0].position);
            AssertAt(125, 0, balls[1].position);
            AssertAt(125 + 12 * Math.Sqrt(3), 0, balls[8].position);
            Assert.All(balls, b => Assert.Equal(0, b.velocity.modulo));
        }

        [Fact]
        public void AimGivesContactPointAimLineAndGuidesOrOnlyTheCushionPoint()
        {
            GameEngine.Initialize();
            LogicalBall target = Balls()[1];
            // This point is one diameter (12) from the apex centre, 60° off the line to the cue
            // ball, so the cue ball's centre sits here at the moment of contact.
            float cx = (float)(125 - 12 * Math.Cos(Math.PI / 3));
            float cy = (float)(12 * Math.Sin(Math.PI / 3));
            GameEngine.UpdateAim(cx, cy, 300);

            // Aiming reports the apex ball and starts from (-125, 0). The contact centre is 12
            // from the target's centre, and the aim line ends 3 units past contact along the shot
            // direction.
            Assert.Same(target, GameEngine.aimBall);
            AssertAt(-125, 0, GameEngine.startPos);
            Number2D contact = GameEngine.endBallPos;
            AssertAt(cx, cy, contact, 4);
            double nx = target.position.x - contact.x;
            double ny = target.position.y - contact.y;
            Assert.Equal(12, Math.Sqrt(nx * nx + ny * ny), 9);
            double dx = cx + 125.0;
            double ux = dx / Math.Sqrt(dx * dx + cy * cy);
            double uy = cy / Math.Sqrt(dx * dx + cy * cy);
            AssertAt(contact.x + 3 * ux, contact.y + 3 * uy, GameEngine.endPos);

            // The guides predict the split without moving the target. The cue ball leaves
            // perpendicular to the centre line (dot product 0) and ends on the x = 244 rail. The
            // target runs along the centre line away from the cue (cross product 0, positive dot)
            // and ends on the y = -119 rail, starting from the touching point halfway between the
            // centres.
            Assert.Equal(0, target.velocity.modulo);
            AssertAt(contact.x, contact.y, GameEngine.velocityStartPosA);
            double ax = GameEngine.velocityEndPosA.x - contact.x;
            double ay = GameEngine.velocityEndPosA.y - contact.y;
            Assert.Equal(0, ax * nx + ay * ny, 6);
            Assert.Equal(244, GameEngine.velocityEndPosA.x, 9);
            double bx = GameEngine.velocityEndPosB.x - target.position.x;
            double by = GameEngine.velocityEndPosB.y - target.position.y;
            Assert.Equal(0, bx * ny - by * nx, 6);
            Assert.True(bx * nx + by * ny > 0);
            Assert.Equal(-119, GameEngine.velocityEndPosB.y, 9);
            AssertAt(target.position.x - nx / 2, target.position.y - ny / 2, GameEngine.velocityStartPosB);

            // When no ball lies on the line, no aim ball is reported; the end ball position stops
            // on the y = 119 rail and the line extends 3 beyond it.
            GameEngine.UpdateAim(-125, 200);
            Assert.Null(GameEngine.aimBall);
            AssertAt(-125, 119, GameEngine.endBallPos);
            AssertAt(-125, 122, GameEngine.endPos);
        }

        [Fact]
        public void CollisionEngine2SubStepsOneBallToEachCushionHit()
        {
            GameEngine.Initialize();
            // Ball 3 at x = 204 moving +10 reaches x = 244 after 4. Nothing is found within 3, but
            // within 10 a cushion hit is found, with ballB set to -1.
            LogicalBall ball = Ball(204, 0, 10, 0, 3);
            Assert.Null(CollisionEngine2.findFirstCollisionBall(ball, 3));
            CollisionData hit = CollisionEngine2.findFirstCollisionBall(ball, 10);
            Assert.Equal(new double[] { 3, -1, 4, 0, 250 }, new[] { hit.ballA, hit.ballB, hit.time, hit.x, hit.y });
            var first = CollisionEngine2.findTableFistCollisionBall(ball, 10);
            Assert.Empty(CollisionEngine2.findTableFistCollisionBall(ball, 3));
            Assert.Equal(4, ((CollisionData)Assert.Single(first)).time);

            // The run spends 4 reaching 244 and the remaining 6 travelling back 60 to 184; the
            // ball ends with no velocity, and cushion slot 3 records 3.
            CollisionEngine2.collistionCushionList[3] = 0;
            CollisionEngine2.runBallCollision(ball, 10);
            AssertAt(184, 0, ball.position);
            Assert.Equal(0, ball.velocity.modulo);
            Assert.Equal(3, CollisionEngine2.collistionCushionList[3]);

            // Moving at 1000 diagonally into the corner for 0.01 clamps the position to (238,
            // 118). It reverses both velocity components and takes 1.5/√2 off each, a total speed
            // loss of 1.5.
            ball = Ball(240, 110, 1000, 1000);
            CollisionEngine2.runBallCollision(ball, 0.01);
            AssertAt(238, 118, ball.position);
            Assert.Equal(-1000 + 1.5 / Math.Sqrt(2), ball.velocity.x, 9);
            Assert.Equal(ball.velocity.x, ball.velocity.y, 9);

            // Passing the corner (250, 125) from outside, it touches it at (256, 125): the tangent is vertical there.
            hit = CollisionEngine2.findFirstCollisionBall(Ball(256, 131, 0, -10), 1);
            Assert.Equal(new double[] { 0.6, 0, 6 }, new[] { Math.Round(hit.time, 9), Math.Round(hit.x, 9), hit.y });
        }

        [Fact]
        public void RunningStepsFixedCyclesCarriesPartialOnesAndDropsTimeOnceBallsStop()
        {
            GameEngine.Initialize();
            LogicalBall cue = Table.guideBall;
            // Counts fixed cycles from the cue ball's speed, where each cycle removes 1.5 from 30.
            Func<double> steps = () => Math.Round((30 - cue.velocity.modulo) / 1.5, 6);
            GameEngine.Shoot(new Number3D { y = 30 }, new Number3D());
            // Leftover time carries between calls. 0.01 alone runs no cycle, a total of 0.025
            // gives 2, 0.029 is still 2, and 0.031 gives 3.
            Assert.True(GameEngine.Running(0.01));
            Assert.Equal(0, steps());
            Assert.True(GameEngine.Running(0.015));
            Assert.Equal(2, steps());
            Assert.True(GameEngine.Running(0.004));
            Assert.Equal(2, steps());
            Assert.True(GameEngine.Running(0.002));
            Assert.Equal(3, steps());
            // 20 cycles of 1.5 stop a speed of 30, so 0.5 ends the run and Running returns false.
            Assert.False(GameEngine.Running(0.5));
            Assert.Equal(0, cue.velocity.modulo);

            // The leftover time from the 0.5 call is dropped once the balls stop, so 0.0095 on a
            // fresh shot runs no cycle.
            GameEngine.Shoot(new Number3D { y = 30 }, new Number3D());
            Assert.True(GameEngine.Running(0.0095));
            Assert.Equal(0, steps());
        }

        /// <summary>
        /// The segment runs from (-10, 0) to (10, 0), the point is the origin, and 100 is the limit
        /// returned when there is no hit. Falling at 2 from y = 20 touches after (20 - 6)/2 = 7.
        /// Moving away, moving sideways, passing beyond the end, or arriving only after 140 all
        /// give 100. Starting at y = 6 gives 0. For the point, an offset of 3 gives (20 - √27)/2 ≈
        /// 7.4019, and an offset of 7 misses.
        /// </summary>
        [Theory]
        [InlineData(true, 0, 20, 0, -2, 7)]
        [InlineData(true, 0, 20, 0, 2, 100)]
        [InlineData(true, 0, 20, 1, 0, 100)]
        [InlineData(true, 50, 20, 0, -2, 100)]
        [InlineData(true, 0, 20, 0, -0.1, 100)]
        [InlineData(true, 0, 6, 0, -2, 0)]
        [InlineData(false, 3, 20, 0, -2, 7.401923788646684)]
        [InlineData(false, 7, 20, 0, -2, 100)]
        [InlineData(false, 0, 20, 0, 2, 100)]
        public void HitTimesOfABallAgainstASegmentOrAPoint(bool line, double x, double y, double vx, double vy, double time)
        {
            LogicalBall ball = Ball(x, y, vx, vy);
            double t = line
                ? Collision.ballLineCollisionTime(ball, new Number2D(-10, 0), new Number2D(10, 0), 100)
                : Collision.ballPointCollisionTime(ball, new Number2D(0, 0), 100);
            Assert.Equal(time, t, 9);
        }

        /// <summary>
        /// getAngle of (0, 250) is a right angle, returned in radians unless Common.useDEGREES is
        /// set. Reflecting (3, 4) about a vertical line flips x, and (1, 0) about a 45° line
        /// becomes (0, 1).
        /// </summary>
        [Theory]
        [InlineData(false, 0, 250, 90, 3, 4, -3, 4)]
        [InlineData(true, 0, 250, 90, 3, 4, -3, 4)]
        [InlineData(true, 1, 1, 45, 1, 0, 0, 1)]
        public void ReflectionAboutTheCushionAngleInRadiansOrDegrees(bool degrees, double ex, double ey, double deg, double vx, double vy, double rx, double ry)
        {
            // The flag is a shared static, so the test checks that it starts false and resets it
            // whatever happens.
            Assert.False(Common.useDEGREES);
            Common.useDEGREES = degrees;
            try
            {
                LogicalBall ball = Ball(0, 0, vx, vy);
                double angle = Collision.getAngle(ex, ey);
                Assert.Equal(degrees ? deg : deg * Math.PI / 180, angle, 9);
                Collision.ballLineCollision(ball, angle);
                AssertAt(rx, ry, ball.velocity);
            }
            finally
            {
                Common.useDEGREES = false;
            }
        }

        /// <summary>
        /// Ball b sits one diameter away. a's velocity along the centre line passes to b and a
        /// keeps the perpendicular part: with the line along (0.6, 0.8), (5, 0) splits into (1.8,
        /// 2.4) for b and (3.2, -2.4) for a.
        /// </summary>
        [Theory]
        [InlineData(12, 0, 5, 0, 0, 0, 0, 0, 5, 0)]
        [InlineData(7.2, 9.6, 5, 0, 0, 0, 3.2, -2.4, 1.8, 2.4)]
        public void EqualMassesExchangeVelocityAlongTheCentreLine(double bx, double by, double avx, double avy, double bvx, double bvy, double ax2, double ay2, double bx2, double by2)
        {
            LogicalBall a = Ball(0, 0, avx, avy);
            LogicalBall b = Ball(bx, by, bvx, bvy);
            Collision.ballBallCollision(a, b);
            AssertAt(ax2, ay2, a.velocity);
            AssertAt(bx2, by2, b.velocity);
        }

        /// <summary>
        /// A speed of 300 loses 150 in one unit, halving along its direction to (90, 120); a speed
        /// of 100 comes to rest rather than reversing.
        /// </summary>
        [Theory]
        [InlineData(180, 240, 1, 90, 120)]
        [InlineData(60, 80, 1, 0, 0)]
        public void FrictionSlowsABallAlongItsPathToRest(double vx, double vy, double time, double rx, double ry)
        {
            LogicalBall ball = Ball(0, 0, vx, vy);
            Collision.updateVelocity(ball, time);
            AssertAt(rx, ry, ball.velocity);
        }
    }
}
