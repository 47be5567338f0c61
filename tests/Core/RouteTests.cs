/*
 * Loads one route with four points and three video points, then checks how Route maps distances to
 * video frames and how it derives slope, climb, altitude, location and bearing from the points.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Routes;
using Xunit;
using static Training.Tests.Core.CoreTestData;

namespace Training.Tests.Core
{
    public class RouteTests
    {
        private static Route VideoRoute()
        {
            return LoadRoute(new SetRouteData
            {
                routeID = 7,
                routeName = "Hills",
                videoUrl = "video.mp4",
                points = new[]
                {
                    Point(0, 100, 48.0, 17.0),
                    Point(100, 110, 48.0009, 17.0),
                    Point(200, 105, 48.0018, 17.0),
                    Point(300, 120, 48.0018, 17.00134),
                },
                videoPoints = new[]
                {
                    new VideoPoint { distance = 0, time = 0 },
                    new VideoPoint { distance = 100, time = 10 },
                    new VideoPoint { distance = 200, time = 15 },
                },
            });
        }

        [Fact]
        public void FramesAndDistancesFollowTheVideoPoints()
        {
            // Distance 150 lies midway between the video points at 10 s and 15 s, which gives 12.5
            // s. The expected 375 equals 12.5 × 30, and the 450 frames equal the last point's 15 s
            // × 30. Distances before the first video point give frame 0, and those past the last
            // give 450.
            var route = VideoRoute();

            Assert.True(route.HasVideo);
            Assert.False(route.IsAR);
            Assert.Equal(375f, route.GetFrameForDistance(150), 3);
            Assert.Equal(150f, route.GetDistanceForFrame(375), 3);
            Assert.Equal(0f, route.GetFrameForDistance(-5));
            Assert.Equal(450f, route.GetFrameForDistance(250));
            Assert.Equal(450, route.FrameCount);
        }

        [Fact]
        public void SlopeClimbAltitudeAndLocationComeFromThePoints()
        {
            var route = VideoRoute();

            // Slope is the altitude change over the leg's length: +10 over 100 m is 0.1, -5 over
            // 100 m is -0.05, and past the 300 m end the slope is 0.
            Assert.Equal(300f, route.Length);
            Assert.Equal(0.1f, route.GetSlope(50), 5);
            Assert.Equal(-0.05f, route.GetSlope(150), 5);
            Assert.Equal(0f, route.GetSlope(350));
            // Only ascent counts: 100, 110, 105, 120 climb 0, 10, 10, 25.
            Assert.Equal(25f, route.Climb);
            // Up to 150 only the first leg's 10 m counts as climb, and 0 to 50 is half of it, 5 m.
            // The altitude at 150 is midway between 110 and 105, which is 107.5.
            Assert.Equal(10f, route.GetClimb(150), 4);
            Assert.Equal(5f, route.GetClimbBetween(0, 50), 4);
            Assert.Equal(107.5f, route.GetAltitude(150), 4);
            Assert.Equal(100f, route.MinAltitude);
            Assert.Equal(120f, route.MaxAltitude);

            // Distance 50 is halfway along the first leg, so the latitude is about 48.00045.
            route.GetLocation(50, out double latitude, out double longitude);
            Assert.InRange(latitude, 48.00044, 48.00046);
            Assert.Equal(17.0, longitude, 4);
        }

        [Fact]
        public void BearingIsTheLegBeforeTheDistance()
        {
            var route = VideoRoute();

            // North for the first two legs (kept as one 2D leg), then east.
            Assert.Equal(0f, route.GetBearing(50), 1);
            Assert.Equal(0f, route.GetBearing(150), 1);
            Assert.Equal(90f, route.GetBearing(250), 0);
            Assert.Equal(3, route.Point2dCount);
        }
    }
}
