/*
 * Stores one route's GPS points and solved camera poses, and converts between distance along the
 * route, video frame, altitude, climb, bearing and camera pose. LoadRouteData fills the point
 * arrays, the cumulative climbs and a thinned 2D point list with bearings. When the route is AR it
 * then derives per-frame distances and smoothed positions from cameraPositions, so camera poses
 * must already be present. Lookups binary-search an ascending cumulative array, interpolate
 * linearly between the two neighbours and clamp outside the range. IsAR picks the frame mapping:
 * per-frame camera-pose distances, or the sparse video sync points.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.MatrixExtensions;
using Assets.Scripts.Routes;

using Assets.Scripts.Utils.Log;
using Assets.Scripts.Messaging.Data;
using Assets.Scripts.Maths;
using System.Globalization;

/// <summary>
/// Lives on a GameObject that RouteObject children find with GetComponentInParent; its lookups work
/// only after LoadRouteData has run, and for AR routes also after camera poses are loaded.
/// </summary>
public class Route : MonoBehaviourWithLog
{
    /// <summary>
    /// Overwritten by data.routeID in LoadRouteData; title is likewise replaced by data.routeName.
    /// </summary>
    public int ID;
    public string videoURL;
    /// <summary>
    /// Turns video point times into frame numbers and per-frame distances into speeds. It must be
    /// set before LoadRouteData, which multiplies by it.
    /// </summary>
    public float VideoFps = 30;
    public string title = "New Route";
    public string author = "Author";
    public string country = "Country";

    public float yOffset { get; set; } = 1.5f;
    public float lOffset { get; set; } = 3;
    public float rOffset { get; set; } = 1;
    /// <summary>
    /// RouteSplit divides world-space distances by this to compare them with route distances.
    /// </summary>
    public float scale = 2.5f;
    public float routeYOffset = 3.2f;
    public float pointSegmentSize = 2.5f;
    public int pointAreaSize = 5;
    /// <summary>
    /// Starts true; LoadRouteData recomputes it from the route data, and the text pose loader sets
    /// it to true.
    /// </summary>
    public bool IsAR { get; private set; } = true;
    public int frameOffset;

    /// <summary>
    /// Minimum and maximum of the point altitudes, computed in LoadRouteData.
    /// </summary>
    public float MinAltitude { get; private set; }
    public float MaxAltitude { get; private set; }
    /// <summary>
    /// Copied unchanged from the route data rather than computed from the points.
    /// </summary>
    public float MaxSlope { get; private set; }
    public float AverageSlope { get; private set; }

    public bool HasVideo { get; private set; }
    /// <summary>
    /// In AR mode this is the number of camera poses. Otherwise it is the frame number of the last
    /// video point truncated to an integer, e.g. a last frame value of 4500.6 gives 4500.
    /// </summary>
    public int FrameCount {
        get
        {
            if (IsAR)
                return cameraPositions.Length;
            else
                return (int)videoFrames[videoFrames.Length-1];
        }
    }

    public int PointCount {
        get
        {
            return this.points.Length;
        }
    }

    public RoutePoint[] Points
    {
        get
        {
            return this.points;
        }
    }

    public int Point2dCount
    {
        get
        {
            return this.points2d.Length;
        }
    }

    public RoutePoint[] Points2d
    {
        get
        {
            return this.points2d;
        }
    }

    public int VideoPointCount
    {
        get
        {
            return this.videoDistances.Length;
        }
    }

    /// <summary>
    /// Cumulative distance of the last point; distances is filled by LoadRouteData.
    /// </summary>
    public float Length
    {
        get
        {
            return distances[distances.Length - 1];
        }
    }

    /// <summary>
    /// Total ascent over the whole route, because climbs accumulates only rising altitude steps.
    /// </summary>
    public float Climb
    {
        get
        {
            return climbs[climbs.Length - 1];
        }
    }

    /// <summary>
    /// True once the video sync arrays exist. LoadRouteData creates them only when the data carries
    /// video points, so a route loaded without them stays false.
    /// </summary>
    public bool IsDataLoaded
    {
        get
        {
            return this.videoDistances != null;
        }
    }

    #region route-points-data

    // Cumulative array saving the length of the route per each video sequence point
    // Each value pair (video_distances[i], video_frames[i]) marks that on

    // the portion of the route between video_sequence[i-1] to video_sequence[i], the video from frame  video_frames[i-1] to frame  video_frames[i]  is playing

    [NonSerialized]
    private RoutePoint[] points = null;
    /// <summary>
    /// Parallel to points: distances[i] and altitudes[i] are copied from points[i] as floats, and
    /// the lookups assume distances ascend.
    /// </summary>
    [NonSerialized]
    private float[] distances;
    [NonSerialized]
    private float[] altitudes;
    /// <summary>
    /// Cumulative ascent per point; descents add nothing, so the values never decrease.
    /// </summary>
    [NonSerialized]
    private float[] climbs;
    /// <summary>
    /// Subset of points kept where the heading changes; the first and last point are always
    /// included.
    /// </summary>
    [NonSerialized]
    private RoutePoint[] points2d;
    [NonSerialized]
    private float[] distances2d;
    /// <summary>
    /// Has one entry fewer than points2d; bearings2d[i] is the bearing from points2d[i] to
    /// points2d[i + 1].
    /// </summary>
    [NonSerialized]
    private float[] bearings2d;
    [NonSerialized]
    private float[] videoDistances; //length of the route at time of video points
    [NonSerialized]
    private float[] videoFrames; // frame numbers at time of video points

    // Save the output camera parameters (from camera trainer)
    [SerializeField][HideInInspector]
    public Vector3[] cameraPositions;
    /// <summary>
    /// One rotation per pose, parallel to cameraPositions; LoadCameraPoses rebuilds both arrays
    /// together from the pose matrices.
    /// </summary>
    [SerializeField][HideInInspector]
    public Quaternion[] cameraRotations;

    /// <summary>
    /// Per-frame visibility values; RouteObject adds the interpolated value to the current frame to
    /// get how far ahead objects may show.
    /// </summary>
    [SerializeField][HideInInspector]
    public int[] frameVisibility;
    /// <summary>
    /// Pose index at which each TRAJECTORY block of the pose text begins, in file order.
    /// </summary>
    [SerializeField][HideInInspector]
    public int[] cameraRouteSegments;
    /// <summary>
    /// After CreateFrameDistances these are camera path lengths rescaled to match the GPS distances
    /// at the video points.
    /// </summary>
    [SerializeField][HideInInspector]
    public float[] frameDistances; // cumulative distance from the start for each frame

    /// <summary>
    /// Same length as cameraPositions; rebuilt by CreateFilteredCameraPositions and read by
    /// SetCameraTransformForRider.
    /// </summary>
    [NonSerialized][HideInInspector]
    public Vector3[] filteredCameraPositions; // smoothened camera positions - used for camera rider

    #endregion

    #region route-data-lookup

    // Find a specific frame position recorded via get_solved_cameras_params.py
    // Searches for the segments next to the searched sequence point
    public int IndexOfVideoPointForDistance(float distance)
    {
        // The search needs videoDistances sorted ascending. A miss gives the index of the first
        // larger entry: for {0, 100, 250} a distance of 120 gives 2. Below 0 the result is 0, and
        // above 250 it is 3 (the array length), which callers treat as past the end.
        int localIndex = Array.BinarySearch(videoDistances, distance);

        // If we didn't find an exact match, convert index
        // http://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (localIndex < 0)
        {
            return ~localIndex;
        }
        // We found an exact match!
        return localIndex;
    }

    public int IndexOfVideoPointForFrame(float frame)
    {
        // Same convention over videoFrames: the index of an exact match, else of the first larger
        // frame, 0 before the start and the array length past the end.
        int localIndex = Array.BinarySearch(this.videoFrames, frame);

        // If we didn't find an exact match, convert index
        // http://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (localIndex < 0)
        {
            return ~localIndex;
        }
        // We found an exact match!
        return localIndex;
    }


    public int IndexOfPointForDistance(float distance)
    {
        // Same convention over the per-point distances; GetClimb, GetLocation, GetAltitude and
        // GetSlope treat 0 and PointCount as out-of-range markers.
        int localIndex = Array.BinarySearch(this.distances, distance);

        // If we didn't find an exact match, convert index
        // http://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (localIndex < 0)
        {
            return ~localIndex;
        }
        // We found an exact match!
        return localIndex;
    }

    public int IndexOfPoint2dForDistance(float distance)
    {
        // Same convention over distances2d, used by the bearing lookups.
        int localIndex = Array.BinarySearch(this.distances2d, distance);

        // If we didn't find an exact match, convert index
        // http://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (localIndex < 0)
        {
            return ~localIndex;
        }
        // We found an exact match!
        return localIndex;
    }
    public int IndexOfFrameForDistance(float distance)
    {
        // Same convention over frameDistances; in AR mode a result equal to FrameCount means the
        // distance lies beyond the last frame.
        int localIndex = Array.BinarySearch(frameDistances, distance);

        // If we didn't find an exact match, convert index
        // http://msdn.microsoft.com/en-us/library/w4e7fxsh(v=vs.110).aspx
        if (localIndex < 0)
        {
            return ~localIndex;
        }
        // We found an exact match!
        return localIndex;
    }

    /// <summary>
    /// Inverse of GetDistanceForFrame; it returns a fractional frame so callers can interpolate
    /// poses between frames.
    /// </summary>
    public float GetFrameForDistance(float distance)
    {
        if (IsAR)
        {
            int nextSequenceFrameIndex = IndexOfFrameForDistance(distance);
            // Distances at or before the first frame map to frame 0, and distances beyond the last
            // frame map to the last frame index.
            if (nextSequenceFrameIndex == 0)
            {
                return 0;
            }
            else if (nextSequenceFrameIndex == FrameCount)
            {
                return FrameCount - 1;
            }
            else
            {
                // Example: frameDistances[4] = 10 and frameDistances[5] = 12 with distance 11 give
                // index 5, t = 0.5 and frame 4.5.
                float frameInterpolationValue = Mathf.InverseLerp(frameDistances[nextSequenceFrameIndex - 1], frameDistances[nextSequenceFrameIndex], distance);
                return Mathf.Lerp(nextSequenceFrameIndex - 1, nextSequenceFrameIndex, frameInterpolationValue);
            }
        }
        else
        {
            // Non-AR routes interpolate between the sparse video sync points instead of per-frame
            // distances, clamping to the first and last video frame.
            int nextSequenceFrameIndex = IndexOfVideoPointForDistance(distance);
            if (nextSequenceFrameIndex == 0)
            {
                return videoFrames[0];
            }
            else if (nextSequenceFrameIndex == VideoPointCount)
            {
                return videoFrames[videoFrames.Length - 1];
            }
            else
            {
                float frameInterpolationValue = Mathf.InverseLerp(videoDistances[nextSequenceFrameIndex - 1], videoDistances[nextSequenceFrameIndex], distance);
                return Mathf.Lerp(videoFrames[nextSequenceFrameIndex - 1], videoFrames[nextSequenceFrameIndex], frameInterpolationValue);
            }
        }

    }

    public float GetDistanceForFrame(float frame)
    {
        if (IsAR)
        {
            // Rounding up finds the frame after the fraction. Frame 4.25 gives nextIndex 5 and t =
            // 0.25 between frameDistances[4] and [5], while a whole frame such as 5 gives t = 1
            // and exactly frameDistances[5].
            int nextIndex = (int)Math.Ceiling(frame);
            if (nextIndex <= 0)
            {
                return frameDistances[0];
            }
            else if (nextIndex >= FrameCount)
            {
                return frameDistances[frameDistances.Length - 1];
            }
            else
            {
                float frameInterpolationValue = frame - (nextIndex - 1);

                return Mathf.Lerp(frameDistances[nextIndex - 1], frameDistances[nextIndex], frameInterpolationValue);
            }
        }
        else
        {
            // Binary search on videoFrames; the matching distance is then interpolated between the
            // neighbouring sync points.
            int nextIndex = IndexOfVideoPointForFrame(frame);
            if (nextIndex <= 0)
            {
                return videoDistances[0];
            }
            else if (nextIndex >= VideoPointCount)
            {
                return videoDistances[videoDistances.Length - 1];
            }
            else
            {
                float frameInterpolationValue = Mathf.InverseLerp(videoFrames[nextIndex - 1], videoFrames[nextIndex], frame);
                return Mathf.Lerp(videoDistances[nextIndex - 1], videoDistances[nextIndex], frameInterpolationValue);
            }
        }
    }

    // Interpolates between frames if needed
    public float GetVisibilityForFrame(float frame)
    {
        // Routes without visibility data report 0, which leaves RouteObject with a visibility
        // horizon at the current frame.
        if (frameVisibility == null || frameVisibility.Length == 0)
        {
            return 0;
        }

        // Same ceiling-based interpolation as GetDistanceForFrame, clamped to the first and last
        // stored value.
        int nextIndex = (int)Math.Ceiling(frame);
        if (nextIndex <= 0)
        {
            return frameVisibility[0];
        }
        else if (nextIndex >= frameVisibility.Length)
        {
            return frameVisibility[frameVisibility.Length - 1];
        }
        else
        {
            float currentFrameInterpolationValue = frame - (nextIndex - 1);
            return Mathf.Lerp(frameVisibility[nextIndex - 1], frameVisibility[nextIndex], currentFrameInterpolationValue);
        }
    }

    public Vector3 GetCameraPosition(float frame)
    {
        return GetCameraPosition(frame, cameraPositions);
    }

    /// <summary>
    /// The upper clamp uses FrameCount rather than the passed array's length, so the array is
    /// expected to hold one position per frame, as filteredCameraPositions does.
    /// </summary>
    public Vector3 GetCameraPosition(float frame, Vector3[] cameraPositions)
    {
        int nextIndex = (int)Math.Ceiling(frame);
        if (nextIndex <= 0)
        {
            return cameraPositions[0];
        }
        else if (nextIndex >= FrameCount)
        {
            return cameraPositions[cameraPositions.Length - 1];
        }
        else
        {
            float currentFrameInterpolationValue = frame - (nextIndex - 1);
            // Positions are blended linearly between the two surrounding poses by the fractional
            // part of the frame.
            return Vector3.Lerp(cameraPositions[nextIndex - 1], cameraPositions[nextIndex], currentFrameInterpolationValue);
        }
    }

    public Quaternion GetCameraRotation(float frame)
    {
        // Clamping first keeps out-of-range frames on the end rotations. Rotations are blended
        // with Slerp, so the result stays a unit rotation.
        frame = Mathf.Clamp(frame, 0, FrameCount);
        int nextIndex = (int)Math.Ceiling(frame);
        if (nextIndex <= 0)
        {
            return cameraRotations[0];
        }
        else if (nextIndex >= FrameCount)
        {
            return cameraRotations[cameraRotations.Length - 1];
        }
        else
        {
            float currentFrameInterpolationValue = frame - (nextIndex - 1);
            return Quaternion.Slerp(cameraRotations[nextIndex - 1], cameraRotations[nextIndex], currentFrameInterpolationValue);
        }
    }

    /// <summary>
    /// Places the transform exactly on the solved pose with no extra offset.
    /// </summary>
    public void SetCameraTransform(float frame, Transform transform)
    {
        SetCameraTransform(frame, transform, Vector3.zero, Quaternion.identity);
    }

    /// <summary>
    /// Intrinsics read from the INTRINSICS line of the pose text; alpha stays 0 when no such line
    /// was read, which disables SetCameraProjection.
    /// </summary>
    [Serializable]
    public struct CameraProjectionParameters
    {
        public float alpha;
        public float beta;
        public float cx;
        public float cy;
    }
    [SerializeField]
    public CameraProjectionParameters cameraProjectionParameters;

    /// <summary>
    /// Adjusts cx or cy so the projection matches the screen's aspect. Because the matrix divides
    /// by cx and cy, a larger value widens the view on that axis.
    /// </summary>
    public void SetCameraProjection(float frame, Camera camera, bool fitInside = false)
    {
        if (cameraProjectionParameters.alpha != 0)
        {
            float aspectFocal = (cameraProjectionParameters.cx / cameraProjectionParameters.cy);
            float aspectReal = (float)Screen.width / Screen.height;
            float cx = cameraProjectionParameters.cx;
            float cy = cameraProjectionParameters.cy;
            if (fitInside)
            {
                // fitInside enlarges one extent so the whole source frame is shown; e.g. cx = 960
                // and cy = 540 on a 4:3 screen make cy 720, adding space above and below.
                if (aspectReal > aspectFocal)
                    cx = cy * aspectReal;
                if (aspectReal < aspectFocal)
                    cy = cx * 1f / aspectReal;
            }
            else
            {
                // Otherwise one extent is shrunk so the image fills the screen; with the same
                // numbers cx becomes 720 and the sides are cropped.
                if (aspectReal < aspectFocal)
                    cx = cy * aspectReal;
                if (aspectReal > aspectFocal)
                    cy = cx * 1f / aspectReal;
            }
            camera.projectionMatrix = GetCameraProjectionMatrix(cameraProjectionParameters.alpha, cameraProjectionParameters.beta, cx, cy, camera.nearClipPlane, camera.farClipPlane);
        }
    }

    /// <summary>
    /// The translation is added in world space, while the extra rotation is multiplied on the
    /// right, so it acts in the camera's local frame.
    /// </summary>
    public void SetCameraTransform(float frame, Transform transform, Vector3 translation, Quaternion rotation)
    {
        transform.position = GetCameraPosition(frame) + translation;
        transform.rotation = GetCameraRotation(frame) * rotation;
    }

    /// <summary>
    /// Position and rotation take separate frame values: the position comes from the smoothed
    /// positions and the rotation from the raw solved rotations.
    /// </summary>
    public void SetCameraTransformForRider(float framePosition, float frameRotation, Transform transform, Vector3 translation, Quaternion rotation)
    {
        transform.position = GetCameraPosition(framePosition, filteredCameraPositions) + translation;
        transform.rotation = GetCameraRotation(frameRotation) * rotation;
    }

    /// <summary>
    /// Returns route distance per second at the given frame, or 0 at or past the end.
    /// </summary>
    public float VideoSpeed(float frame)
    {
        if( IsAR )
        {
            // AR: the length of the frame step ending at nextIndex times VideoFps, e.g. a 0.2 step
            // at 30 fps gives 6; frames at or before 0 use the first step.
            int nextIndex = (int)Math.Ceiling(frame);
            if (nextIndex <= 0)
            {
                nextIndex = 1;
            }
            if (nextIndex >= FrameCount)
            {
                return 0f;
            }

            // Distance over time; using time of given frame
            return (frameDistances[nextIndex] - frameDistances[nextIndex - 1]) * VideoFps;
        }
        else
        {
            // Non-AR: the sync interval containing the frame gives distance over elapsed seconds,
            // e.g. 100 over 300 frames at 30 fps gives 100 × 30 / 300 = 10.
            int index = IndexOfVideoPointForFrame(frame);
            if (index == 0)
            {
                index = 1;
            }
            if (index == VideoPointCount)
            {
                return 0f;
            }

            // Distance over time; using real time of video
            float routeDifference = videoDistances[index] - videoDistances[index - 1];
            float videoTimeDifference = videoFrames[index] - videoFrames[index - 1];
            // Two sync points on the same frame would divide by zero, so the speed is reported as
            // 0.
            if (videoTimeDifference == 0)
                return 0;

            return routeDifference * (VideoFps / videoTimeDifference);
        }


    }

    public float AverageVideoSpeed(float startFrame, float endFrame)
    {
        // Both ends are clamped to existing frames before the distance difference is divided by
        // the elapsed seconds.
        startFrame = Mathf.Clamp(startFrame, 0, FrameCount - 1);
        endFrame = Mathf.Clamp(endFrame, 0, FrameCount - 1);
        if (startFrame == endFrame)
        {
            // If both frames are the same, 
            return VideoSpeed(startFrame);
        }

        // Distance over time; using real time of video
        return (GetDistanceForFrame(endFrame) - GetDistanceForFrame(startFrame)) * (VideoFps / (endFrame - startFrame));
    }

    #endregion

    #region location-data-lookup

    /// <summary>
    /// Interpolated cumulative ascent at the given distance, clamped to the first and last point.
    /// </summary>
    public float GetClimb(float distance)
    {
        int index = IndexOfPointForDistance(distance);

        if (index == 0)
        {
            return climbs[0];
        }
        else if (index == PointCount)
        {
            return climbs[climbs.Length - 1];
        }
        else
        {
            float frameInterpolationValue = Mathf.InverseLerp(distances[index - 1], distances[index], distance);
            return Mathf.Lerp(climbs[index - 1], climbs[index], frameInterpolationValue);
        }
    }

    public float GetClimbBetween(float distance1, float distance2)
    {
        // The absolute value makes the result independent of which distance comes first.
        return Math.Abs(GetClimb(distance1) - GetClimb(distance2));
    }

    /// <summary>
    /// At the ends the stored double coordinates are returned. Inside the route each coordinate is
    /// cast to float and interpolated with Mathf.Lerp.
    /// </summary>
    public void GetLocation(float distance, out double latitude, out double longitude)
    {
        int index = IndexOfPointForDistance(distance);

        if (index == 0)
        {
            latitude = points[0].latitude;
            longitude = points[0].longitude;
        }
        else if (index == PointCount)
        {
            latitude = points[points.Length - 1].latitude;
            longitude = points[points.Length - 1].longitude;
        }
        else
        {
            float frameInterpolationValue = Mathf.InverseLerp(distances[index - 1], distances[index], distance);
            latitude = Mathf.Lerp((float)points[index - 1].latitude, (float)points[index].latitude, frameInterpolationValue);
            longitude = Mathf.Lerp((float)points[index - 1].longitude, (float)points[index].longitude, frameInterpolationValue);
        }
    }

    public float GetAltitude(float distance)
    {
        int index = IndexOfPointForDistance(distance);

        if (index == 0)
        {
            return altitudes[0];
        }
        else if (index == PointCount)
        {
            return altitudes[altitudes.Length - 1];
        }
        else
        {
            float frameInterpolationValue = Mathf.InverseLerp(distances[index - 1], distances[index], distance);
            return Mathf.Lerp(altitudes[index - 1], altitudes[index], frameInterpolationValue);
        }
    }

    /// <summary>
    /// Slope of the segment containing the distance. Before the start the first segment is used,
    /// and past the end the result is 0.
    /// </summary>
    public float GetSlope(float distance)
    {
        int index = IndexOfPointForDistance(distance);

        if (index == 0)
        {
            return GetSlopeAtSegment(0);
        }
        else if (index == PointCount)
        {
            return 0;
        }
        else
        {
            return GetSlopeAtSegment(index - 1);
        }
    }

    /// <summary>
    /// Rise over run between point index and index + 1, so index must be below PointCount - 1; e.g.
    /// 2.5 up over 50 gives 0.05. A zero-length segment returns 0.
    /// </summary>
    public float GetSlopeAtSegment(int index)
    {
        float dist = distances[index + 1] - distances[index];
        if (dist == 0)
            return 0;
        return (altitudes[index + 1] - altitudes[index]) / dist;
    }

    /// <summary>
    /// Uses the heading of the 2D segment that contains the distance, or the last segment's heading
    /// past the end.
    /// </summary>
    public float GetBearing(float distance)
    {
        int index = IndexOfPoint2dForDistance(distance);
        if (index == 0)
        {
            return bearings2d[0];
        }
        else if (index == Point2dCount)
        {
            return bearings2d[Point2dCount - 2]; // We have n-1 bearings
        }
        else
        {
            return bearings2d[index - 1]; // Take the following point - consistent with minimap
        }
    }

    public float GetBearingSmooth(float distance)
    {
        // The centre point is the 2D point nearest the distance. Blending runs from the midpoint
        // of the segment before it to the midpoint of the segment after it.
        int index = GetIndexOfBearingCenterPoint(distance);

        if (index == 0)
        {
            return bearings2d[0];
        }
        else if (index == Point2dCount - 1)
        {
            return bearings2d[Point2dCount - 2]; // We have n-1 bearings
        }
        else
        {
            float d1middle = (float)Points2d[index - 1].distance;
            float d2middle = (float)Points2d[index].distance;
            float d3middle = (float)Points2d[index + 1].distance;
            // Example: 2D points at 100, 200 and 300 give d1 = 150 and d3 = 250, which are passed
            // to VTMath.Lerp as the positions of bearing1 and bearing2.
            float d1 = Mathf.Lerp(d1middle, d2middle, 0.5f);
            float d3 = Mathf.Lerp(d2middle, d3middle, 0.5f);
            float bearing1 = bearings2d[index - 1];
            float bearing2 = bearings2d[index];
            // Bearings 180 or more apart are converted with GeoMath.ToBearing360 before blending
            // and converted back afterwards, so that a turn across the wrap-around of the bearing
            // scale is blended in the other representation.
            if (Mathf.Abs(bearing2 - bearing1) < 180)
            {
                return VTMath.Lerp(d1, bearing1, d3, bearing2, distance);
            }
            else
            {
                bearing1 = (float)GeoMath.ToBearing360(bearing1);
                bearing2 = (float)GeoMath.ToBearing360(bearing2);
                return (float)GeoMath.FromBearing360(VTMath.Lerp(d1, bearing1, d3, bearing2, distance));
            }
        }
    }

    /// <summary>
    /// Picks the nearer of the two 2D points around the distance: with points at 100 and 200, a
    /// distance of 160 gives the later point and 140 the earlier. Distances outside the route map
    /// to the first or last point.
    /// </summary>
    private int GetIndexOfBearingCenterPoint(float distance)
    {
        int index = IndexOfPoint2dForDistance(distance);

        if (index == 0)
            return 0;
        if (index == Point2dCount)
            return Point2dCount - 1;

        float d1 = (float)Points2d[index - 1].distance;
        float d2 = (float)Points2d[index].distance;
        float middle = Mathf.Lerp(d1, d2, 0.5f);

        if (distance > middle)
            return index;
        return index - 1;
    }

    private float GetBearingTo(RoutePoint point1, RoutePoint point2)
    {
        return (float)GeoMath.BearingTo(point1.latitude, point1.longitude, point2.latitude, point2.longitude);
    }

    #endregion


    /// <summary>
    /// Builds an OpenGL-style perspective matrix. The third row maps the near plane to -1 and the
    /// far plane to +1 in clip space, and the last row sets w = -z for a camera looking down -z.
    /// </summary>
    public Matrix4x4 GetCameraProjectionMatrix(float alpha, float beta, float cx, float cy, float nearClipPlane, float farClipPlane)
    {
        Matrix4x4 projectionMatrix = new Matrix4x4();

        double z_ratio = - (farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
        double z_w_ratio = - 2 * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);

        projectionMatrix.SetRow(0, new Vector4((alpha) / cx, 0, 0, 0));
        projectionMatrix.SetRow(1, new Vector4(0, (beta) / cy, 0, 0));
        projectionMatrix.SetRow(2, new Vector4(0, 0, (float) z_ratio, (float) z_w_ratio));
        projectionMatrix.SetRow(3, new Vector4(0, 0, -1, 0));

        return projectionMatrix;
    }

    /// <summary>
    /// Reads the whole file and parses it with the text overload; any TRAJECTORY line replaces the
    /// scale.
    /// </summary>
    public void LoadCameraPoses(FileInfo posesFile, float scale = 1)
    {
        LoadCameraPoses(File.ReadAllText(posesFile.FullName), scale);
    }

    public void LoadCameraPoses(TextAsset posesAsset, float scale = 1)
    {
        LoadCameraPoses(posesAsset.text, scale);
    }

    /// <summary>
    /// Parses one directive per line. Because the reader is consumed in a do-while, continue jumps
    /// to the null check and moves on to the next line.
    /// </summary>
    private void LoadCameraPoses(string posesStr, float scale = 1)
    {
        List<Matrix4x4> matrices = new List<Matrix4x4>();
        List<int> cameraRouteSegments = new List<int>();
        string line;
        StringReader reader = new StringReader(posesStr);

        // Intrinsics are reset first, so a text without an INTRINSICS line leaves alpha at 0.
        this.cameraProjectionParameters = new CameraProjectionParameters();

        try
        {
            using (reader)
            {
                do
                {
                    line = reader.ReadLine();

                    if (line != null)
                    {
                        Matrix4x4 newMatrix = new Matrix4x4();
                        newMatrix.SetRow(3, new Vector4(0, 0, 0, 1));

                        // Tokens are split on spaces with empty entries dropped. A blank line
                        // yields no tokens, so segment[0] throws and the catch below ends parsing.
                        string[] segment = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        switch (segment[0])
                        {
                            case "TRAJECTORY":
                                // The fourth token scales the translations of the poses that
                                // follow, and the current pose count marks where this trajectory
                                // starts.
                                scale = float.Parse(segment[3], CultureInfo.InvariantCulture.NumberFormat);
                                cameraRouteSegments.Add(matrices.Count);
                                continue;

                            case "INTRINSICS":
                                this.cameraProjectionParameters.alpha = float.Parse(segment[1], CultureInfo.InvariantCulture.NumberFormat);
                                this.cameraProjectionParameters.beta = float.Parse(segment[2], CultureInfo.InvariantCulture.NumberFormat);
                                this.cameraProjectionParameters.cx = float.Parse(segment[3], CultureInfo.InvariantCulture.NumberFormat);
                                this.cameraProjectionParameters.cy = float.Parse(segment[4], CultureInfo.InvariantCulture.NumberFormat);
                                continue;

                            case "POSE":
                            default:
                                // Ignore the "POSE" word, if any
                                int startIndex = segment[0] == "POSE" ? 2 : 0;
                                // Twelve numbers fill the top three rows of the matrix in row
                                // order; only the fourth column, the translation, is multiplied by
                                // scale.
                                for (int r = 0; r < 3; r++)
                                {
                                    float valX = float.Parse(segment[r * 4 + startIndex], CultureInfo.InvariantCulture.NumberFormat);
                                    float valY = float.Parse(segment[r * 4 + 1 + startIndex], CultureInfo.InvariantCulture.NumberFormat);
                                    float valZ = float.Parse(segment[r * 4 + 2 + startIndex], CultureInfo.InvariantCulture.NumberFormat);
                                    float valW = float.Parse(segment[r * 4 + 3 + startIndex], CultureInfo.InvariantCulture.NumberFormat);
                                    newMatrix.SetRow(r, new Vector4(valX, valY, valZ, valW * scale));
                                }
                                matrices.Add(newMatrix);
                                break;
                        }
                    }
                } while (line != null);

                reader.Close();
            }

            // The flags and segment starts are set only after the whole text parsed. LoadRouteData
            // later recomputes IsAR and HasVideo from the route data.
            this.IsAR = true;
            this.HasVideo = true;
            this.cameraRouteSegments = cameraRouteSegments.ToArray();

            LoadCameraPoses(matrices);
        }
        catch (Exception e)
        {
            // A parse error is logged and the method returns, leaving the earlier poses, flags and
            // segments in place, although the intrinsics were already reset or partly overwritten.
            Debug.Log(e);
            return;
        }
    }
    /// <summary>
    /// Returns the index of the trajectory that contains the frame: with starts {0, 500}, frame 300
    /// gives 0 and frame 600 gives 1. A frame before the first start gives -1.
    /// </summary>
    public int GetFrameSegment(float frame)
    {
        for (int i = 0; i < cameraRouteSegments.Length; i++)
        {
            if (cameraRouteSegments[i] > frame)
                return i - 1;
        }
        return cameraRouteSegments.Length - 1;
    }

    /// <summary>
    /// Replaces both pose arrays with one position and one rotation per matrix, in list order.
    /// </summary>
    public void LoadCameraPoses(List<Matrix4x4> matrices)
    {
        this.cameraPositions = new Vector3[matrices.Count];
        this.cameraRotations = new Quaternion[matrices.Count];

        for (int i = 0; i < matrices.Count; i++)
        {
            Matrix4x4 currentMatrix = matrices[i];
            this.cameraPositions[i] = currentMatrix.ExtractPosition();
            this.cameraRotations[i] = currentMatrix.ExtractRotation();
        }
    }

    /// <summary>
    /// Deserializes SetRouteData from the asset's JSON with JsonUtility.
    /// </summary>
    public void LoadRouteData(TextAsset pointsAsset)
    {
        SetRouteData routeData = JsonUtility.FromJson<SetRouteData>(pointsAsset.text);

        LoadRouteData(routeData);
    }

    public void LoadRouteData(SetRouteData data)
    {
        // Null data leaves the route unchanged.
        if (data == null) return;

        this.ID = data.routeID;
        this.title = data.routeName;

        this.points = data.points;
        // Video needs both sync points and a URL. AR additionally needs a route asset path, so
        // IsAR implies HasVideo.
        bool videoPoints = data.videoPoints != null && data.videoPoints.Length > 0;
        this.HasVideo = videoPoints && !string.IsNullOrEmpty(data.videoUrl);
        this.IsAR = this.HasVideo && !string.IsNullOrEmpty(data.routeAssetFilePath);

        this.AverageSlope = data.avgSlope;
        this.MaxSlope = data.maxSlope;

        // Sync with video
        if (videoPoints)
        {
            videoDistances = new float[data.videoPoints.Length];
            videoFrames = new float[data.videoPoints.Length];

            for(int i = 0; i < data.videoPoints.Length; i++)
            {
                videoDistances[i] = (float)data.videoPoints[i].distance;
                // Sync times are multiplied by VideoFps to give frame numbers, e.g. 12.5 at 30 fps
                // is frame 375.
                videoFrames[i] = (float)data.videoPoints[i].time *VideoFps;
            }
        }
        else
        {
            logger.Warn("Route is without video points - training will run without video.");
        }

        // Points must be non-empty here, and the bearing step below reads points[1], so at least
        // two points are needed.
        this.distances = new float[this.points.Length];
        this.altitudes = new float[this.points.Length];

        for ( int i = 0; i < this.points.Length; i++ )
        {
            this.distances[i] = (float)this.points[i].distance;
            this.altitudes[i] = (float)this.points[i].altitude;
        }

        this.MinAltitude = this.altitudes.Min();
        this.MaxAltitude = this.altitudes.Max();

        this.climbs = new float[this.points.Length];
        this.climbs[0] = 0;
        for (int i = 1; i < this.points.Length; i++)
        {
            // Only rises count: altitudes 10, 15, 12, 20 give climbs 0, 5, 5, 13.
            this.climbs[i] = this.climbs[i - 1] + Math.Max(0, this.altitudes[i] - this.altitudes[i - 1]);
        }

        List<RoutePoint> points2d = new List<RoutePoint>();
        points2d.Add(this.points[0]);
        float lastBearing = GetBearingTo(this.points[0], this.points[1]);

        for (int i = 1; i < this.points.Length - 1; i++) // just for smaller files, it is better to keep info about drone position cca each 2-10 meters; not keeping that much precision for 2d
        {
            // A point is kept when its outgoing bearing differs by more than 0.01 degrees from the
            // last kept bearing. A gradual turn is therefore sampled each time its drift passes
            // that threshold.
            float newBearing = GetBearingTo(this.points[i], this.points[i+1]);
            if (Mathf.Abs(lastBearing - newBearing) > 0.01f) // bearning - degrees
            {
                points2d.Add(this.points[i]);
                lastBearing = newBearing;
            }
        }
        points2d.Add(this.points[this.points.Length - 1]);

        this.points2d = points2d.ToArray();

        this.distances2d = new float[this.points2d.Length];

        for (int i = 0; i < this.points2d.Length; i++)
        {
            this.distances2d[i] = (float)this.points2d[i].distance;
        }

        this.bearings2d = new float[this.points2d.Length - 1];

        for (int i = 0; i < this.points2d.Length - 1; i++)
        {
            this.bearings2d[i] = GetBearingTo(this.points2d[i], this.points2d[i + 1]);
        }

        // CreateFrameDistances reads cameraPositions and the video arrays, so in AR mode the
        // camera poses must be loaded before this call.
        if (IsAR)
        {
            CreateFrameDistances();
            CreateFilteredCameraPositions();
        }
    }

    void CreateFrameDistances()
    {
        // First accumulates the straight-line distances between consecutive camera positions.
        frameDistances = new float[FrameCount];
        frameDistances[0] = 0f;
        for (int i = 1; i < FrameCount; i++)
        {
            float distFromLastFrame = (cameraPositions[i - 1] - cameraPositions[i]).magnitude;
            frameDistances[i] = frameDistances[i - 1] + distFromLastFrame;
        }

        // Missing adjustment; create position-distance conversion; scale distances by difference between route length between GPS derived length and video vs. VIO derived length
        float lastVideoRatio = 0;
        int lastVideoIndex = 0;
        // Then rescales piecewise. At each video point's frame the ratio is its GPS distance over
        // the pose path length there, and the frames in between get a ratio from VTMath.Lerp
        // between the two surrounding ratios. Example: a path length of 50 where the video
        // distance is 100 gives ratio 2.
        for (int i = 1; i < VideoPointCount; i++)
        {
            // Video frames past the last pose are clamped to the last frame. The value read here
            // is still unscaled, because earlier passes scaled only frames before lastVideoIndex.
            int nextVideoIndex = (int)Mathf.Min(this.videoFrames[i], FrameCount - 1);
            float routeLengthatNextVideo = frameDistances[nextVideoIndex];
            float videoRatio = 0; 
            // A zero path length leaves the ratio at 0 instead of dividing by zero.
            if (routeLengthatNextVideo != 0)
                videoRatio = this.videoDistances[i] / routeLengthatNextVideo;
            // The first interval has no earlier ratio, so the first computed ratio is used at both
            // of its ends.
            if (i == 1)
                lastVideoRatio = videoRatio;

            for (int j = lastVideoIndex; j < nextVideoIndex; j++)
            {
                frameDistances[j] *= VTMath.Lerp(lastVideoIndex, lastVideoRatio, nextVideoIndex, videoRatio, j);
            }
            lastVideoIndex = nextVideoIndex;
            lastVideoRatio = videoRatio;
        }
        // Frames after the last video point keep the last ratio.
        for (int i = lastVideoIndex; i < FrameCount; i++)
        {
            frameDistances[i] *= lastVideoRatio;
        }
    }

    // used for camera rider - poses are too shaky
    public void CreateFilteredCameraPositions()
    {
        // Works on a copy; the endpoints stay fixed while the inner positions are averaged with
        // their neighbours.
        Vector3[] filteredPoses = new Vector3[cameraPositions.Length];
        for (int i = 0; i < cameraPositions.Length; i++)
            filteredPoses[i] = cameraPositions[i];

        // Three passes of a three-point average. Because updates happen in place, each point sees
        // its left neighbour already averaged in the same pass.
        int iter = 3;
        for (int k = 0; k < iter; k++)
        { 
            for (int i = 1; i < filteredPoses.Length - 1; i++)
            {
                filteredPoses[i] = (filteredPoses[i - 1] + filteredPoses[i] + filteredPoses[i+1])/3f;
            }
        }
        filteredCameraPositions = filteredPoses;
    }

    // used for camera rider - poses are too shaky
    public void FilterSourceCameraPositions()
    {
        Vector3[] filteredPoses = new Vector3[cameraPositions.Length];
        for (int i = 0; i < cameraPositions.Length; i++)
            filteredPoses[i] = cameraPositions[i];

        // Seven passes of the same in-place average. The result replaces cameraPositions, which
        // changes every later position lookup and, if this runs before LoadRouteData, the frame
        // distances.
        int iter = 7;
        for (int k = 0; k < iter; k++)
        {
            for (int i = 1; i < filteredPoses.Length - 1; i++)
            {
                filteredPoses[i] = (filteredPoses[i - 1] + filteredPoses[i] + filteredPoses[i + 1]) / 3f;
            }
        }
        cameraPositions = filteredPoses;
    }
}
