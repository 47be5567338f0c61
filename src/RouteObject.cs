/*
 * Shows or hides an object placed at a video frame on the route as the training's current frame
 * advances. Update resolves the training controller, the parent Route and the renderers lazily,
 * then does nothing until the controller is initialized. The object is enabled while the current
 * frame is before its own frame and it lies near a visibility horizon ahead, taken from
 * visibleFromFrame or from the route's per-frame visibility. Its alpha ramps near the horizon and
 * changes by at most Time.deltaTime per update. With ExecuteInEditMode the same logic also runs in
 * the editor.
 */
using Assets.Scripts.Trainings.Controllers;
using System;
using UnityEngine;

[ExecuteInEditMode]
public class RouteObject : MonoBehaviour
{
    protected RouteTrainingController trainingController;
    /// <summary>
    /// A negative value uses the route's per-frame visibility; otherwise the horizon lies
    /// videoFrame - visibleFromFrame frames past the current frame.
    /// </summary>
    public float visibleFromFrame = -1;
    /// <summary>
    /// The video frame at which this object sits; the object is shown only while the current frame
    /// is before it.
    /// </summary>
    public float videoFrame = -1;

    private Renderer[] renderers;
    protected Route route; // route containing this object
    protected float lastAlpha;

    void Start()
    {
        trainingController = FindObjectOfType<RouteTrainingController>();
        route = GetComponentInParent<Route>();
        this.renderers = GetComponents<MeshRenderer>();
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        // Update can run in edit mode without a successful Start, so each reference is looked up
        // again while it is missing.
        if (renderers == null)
            renderers = GetComponents<MeshRenderer>();

        if (trainingController == null)
        {
            trainingController = FindObjectOfType<RouteTrainingController>();
        }

        if (route == null)
        {
            route = GetComponentInParent<Route>();
        }

        if (route == null || trainingController == null || renderers == null)
        {
            return;
        }

        if (!trainingController.Initialized)
        {
            return;
        }

        float visibleUntilFrame;
        if (visibleFromFrame < 0)
        {
            visibleUntilFrame = trainingController.VideoFrame + trainingController.Route.GetVisibilityForFrame(trainingController.VideoFrame);
        }
        else
        {
            // Example: videoFrame 900 and visibleFromFrame 600 put the horizon 300 frames past the
            // current frame.
            visibleUntilFrame = trainingController.VideoFrame + (videoFrame - visibleFromFrame);
        }

        // The object stays enabled up to 10 frames beyond the horizon so it can fade in; in the
        // example it is enabled once the current frame passes 590.
        bool active = videoFrame > trainingController.VideoFrame && videoFrame < (visibleUntilFrame + 10);

        foreach (Renderer r in renderers)
        {
            r.enabled = active;
        }

        if (active)
        {
            float alpha = 1;
            // In the last 10 frames before the horizon alpha ramps: current frame 605 puts the
            // horizon at 905, 5 frames past the object, giving 0.5. Beyond the horizon alpha is 0.
            if ((visibleUntilFrame - videoFrame) <= 10 && videoFrame < visibleUntilFrame)
            {
                alpha = Mathf.Lerp(0, 1, (visibleUntilFrame - videoFrame) / 10);
            } 
            else if (videoFrame > visibleUntilFrame)
            {
                alpha = 0;
            }

            // Alpha moves by at most Time.deltaTime per update, so a full fade takes at least one
            // second.
            if ( Math.Abs(alpha-lastAlpha) > Time.deltaTime)
            {
                if (alpha > lastAlpha)
                    alpha = lastAlpha + Time.deltaTime;
                else
                    alpha = lastAlpha - Time.deltaTime;
            }
            lastAlpha = alpha;

            foreach (Renderer r in renderers)
            {
                // The renderer's own material, so objects that share one fade each on their own.
                var tempColor = r.material.color;
                tempColor.a = alpha;
                r.material.color = tempColor;
            }
        }
        else
        {
            // Hidden objects restart their fade from 0 when they reappear.
            lastAlpha = 0;
        }
    }

    /// <summary>
    /// Moves the object onto the camera path at the given frame; route must already be resolved.
    /// </summary>
    public void ResetPosition(float frame)
    {
        Vector3 position = route.GetCameraPosition(frame);
        this.gameObject.transform.position = position;
    }
}
