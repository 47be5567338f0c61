/*
 * Plain serializable data records for routes: points with coordinates, altitude and distance along
 * the route; video information; and video points pairing a distance with a time.
 */
using System;

namespace Assets.Scripts.Routes
{
    [Serializable]
    public class RoutePoint
    {
        public double latitude;
        public double longitude;
        public double altitude;
        public double distance;
    }
    
    [Serializable]
    public class RouteVideoInfo 
    {
        public int ow;
        public int oh;
        public int di;
    }

    [Serializable]
    public class VideoPoint
    {
        public double distance;
        public double time;
    }
}
