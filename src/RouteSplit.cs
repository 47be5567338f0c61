/*
 * Route object that, after the base visibility update, also fades its child UI graphics and a
 * sphere as the main camera nears it. Opacity rises to 0.8 between 500 and 450 route units away,
 * is reduced by the base fade alpha and is rate-limited per update like the base fade.
 */
using Assets.Scripts.Trainings.Controllers;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RouteSplit : RouteObject
{
    /// <summary>
    /// Route-relative distance from the camera below which the split is shown.
    /// </summary>
    private const float SplitDistance = 500;

    private float lastTitleAlpha;

    /// <summary>
    /// Left empty; the lookups in base Update fill trainingController and route while they are
    /// null.
    /// </summary>
    void Start()
    {
    }

    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        if (route == null || trainingController == null)
        {
            return;
        }

        // Example: a world distance of 1150 with scale 2.5 gives 460, which is 40 inside
        // SplitDistance, so opacity is 0.8 × 40 / 50 = 0.64.
        float routeRelativeDistance = Vector3.Distance(transform.position, Camera.main.transform.position) / route.scale;
        float opacity = 0;
        if (routeRelativeDistance < SplitDistance && SplitDistance - routeRelativeDistance < 50)
        {
            opacity = Mathf.Lerp(0, 0.8f, (SplitDistance - routeRelativeDistance) / 50);
        }
        else if (routeRelativeDistance < SplitDistance)
        {
            // Closer than 450 the opacity holds at 0.8; at 500 or more it is 0.
            opacity = 0.8f;
        }

        // Subtracting the base fade alpha dims the split as the object's own renderers fade in;
        // e.g. 0.64 - 0.3 = 0.34.
        opacity = Math.Max(0, opacity - lastAlpha);

        // Same per-update rate limit as the base fade.
        if (Math.Abs(opacity - lastTitleAlpha) > Time.deltaTime)
        {
            if (opacity > lastTitleAlpha)
                opacity = lastTitleAlpha + Time.deltaTime;
            else
                opacity = lastTitleAlpha - Time.deltaTime;
        }
        lastTitleAlpha = opacity;

        // Needs a child named SplitSphere with a MeshRenderer; if the child is missing, this line
        // throws.
        MeshRenderer sphere = transform.Find("SplitSphere").gameObject.GetComponent<MeshRenderer>();

        foreach (Graphic g in GetComponentsInChildren<Graphic>())
        {
            var tempColor = g.color;
            tempColor.a = opacity;
            g.color = tempColor;
        }


        var sphereColor = sphere.material.color;
        sphereColor.a = opacity;
        sphere.material.color = sphereColor;
    }
}
