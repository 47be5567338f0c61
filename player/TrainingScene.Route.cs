// The start's training scene: the route markers of an AR route.
using UnityEngine;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The route markers of an AR route's scene.
    /// </summary>
    public partial class TrainingScene
    {
        /// <summary>Frames between point markers; each marker shows from that many frames before its own.</summary>
        private const int MarkerFrames = 15;

        /// <summary>
        /// Under the Route: a point marker every MarkerFrames frames of the poses and a split marker at
        /// the last frame, all checked by a RouteObjectsController.
        /// </summary>
        private void BuildRouteMarkers()
        {
            Transform markers = Node(Route, "RouteObjects", false).transform;
            Add<RouteObjectsController>(markers);
            int last = Route.cameraPositions.Length - 1;
            for (int frame = MarkerFrames; frame < last; frame += MarkerFrames)
            {
                Marker<RouteObject>(markers, "Marker" + frame, frame);
            }
            RouteSplit split = Marker<RouteSplit>(markers, "Finish", last);
            Add<MeshRenderer>(Node(split, "SplitSphere", false).transform).sharedMaterial = new Material();
            Label(split, "Text", "Finish");
        }

        private T Marker<T>(Transform parent, string name, int frame) where T : RouteObject
        {
            T marker = Add<T>(Node(parent, name, false).transform);
            marker.videoFrame = frame;
            marker.visibleFromFrame = frame - MarkerFrames;
            marker.transform.position = Route.GetCameraPosition(frame);
            Add<MeshRenderer>(marker).sharedMaterial = new Material();
            return marker;
        }
    }
}
