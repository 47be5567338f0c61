using UnityEngine;
using System;
using Assets.Scripts.Trainings.Controllers;

/// <summary>
/// Sets the active state of the point and route labels based on the video frame and whether the scaled point distance is over 500
/// </summary>
public class RouteObjectsController : MonoBehaviour
{
    /// <summary>
    /// Reference to all the objects
    /// </summary>
    RouteObject[] objectsToCheck;

    RouteTrainingController trainingController;

    /// <summary>
    /// Setup code.
    /// </summary>
    public void Start()
    {
        // Children are collected once, so markers added later are never checked.
        objectsToCheck = GetComponentsInChildren<RouteObject>();

        trainingController = FindObjectOfType<RouteTrainingController>();
    }

    private DateTime lastCheck = DateTime.MinValue;

    /// <summary>
    /// Hides points outside the upcoming video frames or too far from the camera
    /// </summary>
    void Update()
    {
        if(trainingController == null || trainingController.Route == null)
        {
            return;
        }

        var delta_last_check = DateTime.UtcNow.Subtract(lastCheck).TotalSeconds;
        
        // A negative delta (clock set back) falls through and runs the check, so a clock change
        // can't stall updates for long.
        if (delta_last_check >= 0 && delta_last_check < 1)
        {
            return;

        }
        lastCheck = DateTime.UtcNow;
        foreach (var obj in objectsToCheck)
        {
            // Only frames from the current one up to 5000 ahead count as upcoming; markers for
            // frames already passed are hidden.
            if (obj.videoFrame < trainingController.VideoFrame ||
                obj.videoFrame > trainingController.VideoFrame + 5000)
            {
                obj.gameObject.SetActive(false);
                continue;
            }
            var dist = Vector3.Distance(Camera.main.transform.position, obj.transform.position);
            // Dividing by Route.scale compares the distance in route units, e.g. 1200 world units
            // at scale 2 is 600 and is hidden.
            if (dist / trainingController.Route.scale > 500)
            {
                obj.gameObject.SetActive(false);
                continue;
            }
            obj.gameObject.SetActive(true);
        }
    }
}
