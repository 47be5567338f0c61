/*
 * Places road signs showing the slope percentage where the route's altitude profile changes
 * notably, in AR training only. Initialize splits the route recursively and keeps points that
 * stand out from a straight altitude line between the ends of their span. It stores their point
 * indices and distances in matching lists in route order. Update runs at most every 0.2 s: it
 * finds the next such point ahead of the main rider and creates a sign once the point is within 30
 * m. LateUpdate removes signs more than 30 m from the rider. The roadSigns dictionary is shared by
 * these steps and is emptied when the component is destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Maths;
using Assets.Scripts.Trainings;
using Assets.Scripts.Trainings.Controllers;
using Assets.Scripts.Utils.Formatters;
using UnityEngine;

namespace Assets.Scripts.Routes
{
    public class RoadSignController : MonoBehaviour
    {
        public GameObject roadSignPrefab;
        public float roadSignLane;

        public bool Initialized { get; private set; }

        /// <summary>
        /// Distance in metres ahead of the rider at which a sign appears. A sign farther than this
        /// from the rider, either side, is removed.
        /// </summary>
        private const float SignDisplayDistance = 30;

        /// <summary>
        /// Point indices of significant points, in ascending order because GetSignificantPoints
        /// adds them in order. The distances list holds the same points' distances at matching
        /// positions, and the binary search relies on that order.
        /// </summary>
        private List<int> indices = new List<int>();

        private List<float> distances = new List<float>();

        /// <summary>
        /// Created signs keyed by position in distances, so each significant point has at most one
        /// sign at a time.
        /// </summary>
        private Dictionary<int, RoadSign> roadSigns = new Dictionary<int, RoadSign>();

        private RouteTrainingController trainingController;
        private Route route;
        private Riders.IRouteRider rider;

        private DateTime lastUpdate = DateTime.MinValue;
        /// <summary>
        /// Rider route distance at the last cleanup pass in LateUpdate.
        /// </summary>
        private float lastDestroyCheck = 0;
        
        private void OnDestroy()
        {
            foreach (RoadSign roadSign in roadSigns.Values)
            {
                Destroy(roadSign.gameObject);
            }

            roadSigns.Clear();
        }

        public void Initialize(RouteTrainingController trainingController)
        {
            // Repeat calls keep the first route, and the indices and distances lists are filled
            // only once.
            if (Initialized)
            {
                return;
            }

            this.trainingController = trainingController;
            route = trainingController.Route;
            
            GetSignificantPoints(0, route.PointCount - 1, indices);

            for (int i = 0; i < indices.Count; i++)
            {
                distances.Add((float)route.Points[indices[i]].distance);
            }

            Initialized = true;
        }

        public void SetActive(bool active)
        {
            gameObject.SetActive(active);

            foreach (RoadSign roadSign in roadSigns.Values)
            {
                roadSign.gameObject.SetActive(active);
            }
        }

        private void Update()
        {
            if (trainingController == null || !trainingController.Initialized || !trainingController.IsAR)
            {
                return;
            }

            if (!Initialized)
            {
                return;
            }

            // Throttles sign checks to about five per second.
            if (DateTime.UtcNow.Subtract(lastUpdate).TotalSeconds < 0.2)
            {
                return;
            }

            rider = trainingController.MainRider;
            
            if (rider == null)
            {
                return;
            }

            lastUpdate = DateTime.UtcNow;
            
            // Index of the first significant point at or beyond the rider. It equals
            // distances.Count when the rider has passed every point.
            int roadSignIndex = GetNextRoadSignIndex(rider.RouteDistance);

            if (roadSignIndex == distances.Count)
            {
                return;
            }
            
            // No sign is placed for points within the first 200 m of the route.
            if (distances[roadSignIndex] < 200)
            {
                return;
            }

            if (!roadSigns.ContainsKey(roadSignIndex))
            {
                if (distances[roadSignIndex] - rider.RouteDistance < SignDisplayDistance)
                {
                    RoadSign roadSign = CreateRoadSign();

                    roadSigns.Add(roadSignIndex, roadSign);

                    float frame = route.GetFrameForDistance(distances[roadSignIndex]);

                    Quaternion cameraRotation = route.GetCameraRotation(frame);
                    
                    // Lowers the sign by 0.4 times its own vertical scale, scaled by the route's
                    // yOffset and scale.
                    Vector3 localPosition = -Vector3.up * 0.4f * roadSign.gameObject.transform.localScale.y
                                          * route.yOffset * route.scale;
                    
                    // Shifts the sign sideways to the camera's left at that frame, by roadSignLane
                    // in route-scaled units.
                    Vector3 localOffset = cameraRotation * Vector3.left * route.scale * roadSignLane;

                    route.SetCameraTransform(frame, roadSign.gameObject.transform, localPosition + localOffset, 
                        Quaternion.Euler(0, 190, 0));

                    // The slope is multiplied by 100 for percent, so 0.053 becomes 5.3 before it
                    // is formatted with one fixed decimal.
                    float slope = route.GetSlopeAtSegment(indices[roadSignIndex]);
                    roadSign.textMesh.text = string.Format("{0}%",
                        UnitFormatter.FormatValue(100 * slope, 1, DecimalPlacesFormat.Fixed));
                }
            }
        }

        private void LateUpdate()
        {
            if (!Initialized || rider == null)
            {
                return;
            }

            // Cleanup runs after 90 m of progress, or when the rider's distance drops below the
            // last check, such as after moving back toward the start.
            if (rider.RouteDistance - lastDestroyCheck > 90 || rider.RouteDistance < lastDestroyCheck)
            {
                DestroyInvisibleRoadSigns();
                lastDestroyCheck = rider.RouteDistance;
            }
        }
        
        private RoadSign CreateRoadSign()
        {
            RoadSign roadSign = new RoadSign();

            roadSign.gameObject = Instantiate(roadSignPrefab, transform.parent);
            roadSign.animator = roadSign.gameObject.GetComponent<Animator>();
            // The prefab must have an Animator and a first child containing a "Text" object with a
            // TextMesh.
            roadSign.textMesh = roadSign.gameObject.transform.GetChild(0).Find("Text").GetComponent<TextMesh>();
            
            return roadSign;
        }

        private void DestroyInvisibleRoadSigns()
        {
            if (rider == null)
            {
                return;
            }

            // Keys are collected first because the dictionary cannot be modified while it is being
            // enumerated.
            var invisibleRoadSigns = new List<int>();
            
            foreach (var kvp in roadSigns)
            {
                if (Math.Abs(rider.RouteDistance - distances[kvp.Key]) > SignDisplayDistance)
                {
                    invisibleRoadSigns.Add(kvp.Key);
                }
            }
            
            foreach (var key in invisibleRoadSigns)
            {
                Destroy(roadSigns[key].gameObject);
                roadSigns.Remove(key);
            }
        }

        private int GetNextRoadSignIndex(float distance)
        {
            // When there is no exact match, List.BinarySearch returns the complement of the index
            // of the next larger element. For distances 150, 420 and 900 with the rider at 300, it
            // returns ~1, which gives index 1.
            int index = distances.BinarySearch(distance);

            if (index >= 0)
            {
                return index;
            }

            return ~index;
        }

        private void GetSignificantPoints(int lo, int hi, List<int> res)
        {
            int point = GetSignificantPoint(lo, hi);

            if (point == -1)
            {
                return;
            }

            // Recursing left before adding the point and right after it keeps res in ascending
            // index order. Span endpoints are never added, only the interior points chosen.
            GetSignificantPoints(lo, point, res);

            res.Add(point);
            
            GetSignificantPoints(point, hi, res);
        }

        /// <summary>
        /// Returns the interior point that deviates most from the straight altitude line between
        /// points lo and hi. It returns -1 when the span is shorter than 100 m or no weighted
        /// deviation exceeds 0.75.
        /// </summary>
        private int GetSignificantPoint(int lo, int hi)
        {
            RoutePoint p0 = route.Points[lo];
            RoutePoint p1 = route.Points[hi];

            if (p1.distance - p0.distance < 100)
            {
                return -1;
            }

            double maxDif = 0;
            int maxIndex = -1;
            
            for (int i = lo + 1; i < hi; i++)
            {
                RoutePoint point = route.Points[i];

                // Candidates within 50 m of either end of the span are skipped.
                if (point.distance - p0.distance < 50 || p1.distance - point.distance < 50)
                {
                    continue;
                }

                double interpolated = VTMath.Lerp(p0.distance, p0.altitude, p1.distance, p1.altitude, point.distance);

                double diff = point.altitude - interpolated;

                // Dips below the line are weighted by 1.1 and rises by 0.9. A 1 m dip (1.1)
                // therefore outranks a 1.2 m rise (1.08).
                diff *= diff < 0 ? 1.1 : 0.9;
                
                diff = Math.Abs(diff);

                if (diff > maxDif)
                {
                    maxDif = diff;
                    maxIndex = i;
                }
            }

            // For example, a lone 0.8 m rise weighs 0.72 and yields no point, while a 0.7 m dip
            // weighs 0.77 and does.
            if (maxDif <= 0.75)
            {
                return -1;
            }

            return maxIndex;
        }
        
        /// <summary>
        /// Pairs a spawned sign object with the Animator and TextMesh looked up on it.
        /// </summary>
        private class RoadSign
        {
            public GameObject gameObject;
            public Animator animator;
            public TextMesh textMesh;
        }
    }
}
