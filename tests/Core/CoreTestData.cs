/*
 * Helpers that make Route components from SetRouteData for the core tests: Point fills one route
 * point, LoadRoute resets EngineHost and loads the data into a new Route, and Climb uses both for
 * a straight two-point route. Test parallelization is off for the whole assembly, so tests that
 * reset EngineHost run one after another.
 */
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Routes;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Training.Tests.Core
{
    /// <summary>
    /// Routes built as the companion app's set_route carries them.
    /// </summary>
    public static class CoreTestData
    {
        public static RoutePoint Point(double distance, double altitude, double latitude = 48.0, double longitude = 17.0)
        {
            return new RoutePoint { distance = distance, altitude = altitude, latitude = latitude, longitude = longitude };
        }

        public static Route LoadRoute(SetRouteData data)
        {
            EngineHost.Reset();
            var route = new GameObject("Route").AddComponent<Route>();
            route.LoadRouteData(data);
            return route;
        }

        /// <summary>
        /// A straight climb northwards: length metres at the given slope.
        /// </summary>
        public static Route Climb(float length, float slope)
        {
            // Climb(3, 0.1f), for example, gives points at distances 0 and 3 with altitudes 100
            // and 100.3, both on longitude 17.0.
            return LoadRoute(new SetRouteData
            {
                routeID = 1,
                routeName = "Climb",
                points = new[] { Point(0, 100, 48.0), Point(length, 100 + length * slope, 48.001) },
            });
        }
    }
}
