using System;
using Assets.Scripts.Routes;

namespace Assets.Scripts.Messaging.Data
{
    /// <summary>
    /// "set_route": the route to ride, also the content of a route's points asset.
    /// </summary>
    [Serializable]
    public class SetRouteData
    {
        public int routeID;
        public string routeName;
        public RoutePoint[] points;
        public VideoPoint[] videoPoints;
        /// <summary>
        /// An http(s) url streams the video, anything else is a downloaded file.
        /// </summary>
        public string videoUrl;
        /// <summary>
        /// Asset bundle of an AR route's scene.
        /// </summary>
        public string routeAssetFilePath;
        public float avgSlope;
        public float maxSlope;
        public bool race;
        /// <summary>
        /// 0 unless the route is an online race.
        /// </summary>
        public int onlineRaceId;
        /// <summary>
        /// UTC start of the online race, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public string onlineRaceStart;
        public bool useOpticalFlow;
        /// <summary>
        /// "host:port" of the multiplayer server to ride the route with others, or race it; empty rides alone.
        /// </summary>
        public string multiplayerServer;
    }
}
