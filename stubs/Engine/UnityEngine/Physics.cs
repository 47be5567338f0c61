// Stand-in of the Unity engine's ray casting: Physics.Raycast, Ray, RaycastHit, LayerMask and the
// colliders. A collider is a box along the axes around its object's position, as big as its scale.
using System;

namespace UnityEngine
{
    /// <summary>A set of layers, one bit a layer.</summary>
    public struct LayerMask
    {
        /// <summary>The bits.</summary>
        public int value;

        /// <summary>The bits.</summary>
        public static implicit operator int(LayerMask mask) => mask.value;

        /// <summary>A mask of these bits.</summary>
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };
    }

    /// <summary>A half-line.</summary>
    public struct Ray
    {
        /// <summary>Start point.</summary>
        public Vector3 origin;

        /// <summary>Unit direction.</summary>
        public Vector3 direction;

        /// <summary>A ray from origin along direction (normalized).</summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction / direction.magnitude;
        }
    }

    /// <summary>What a ray cast hit.</summary>
    public struct RaycastHit
    {
        /// <summary>Transform of the object hit.</summary>
        public Transform transform { get; internal set; }
    }

    /// <summary>A shape rays can hit: a box around its object's position, sized by its scale.</summary>
    public class Collider : Component
    {
    }

    /// <summary>A mesh collider (hit as a box like any collider).</summary>
    public class MeshCollider : Collider
    {
    }

    /// <summary>Ray casting against colliders.</summary>
    public static class Physics
    {
        /// <summary>The nearest collider within maxDistance on the layers of layerMask that the ray crosses.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = maxDistance;
            foreach (GameObject go in EngineHost.SceneObjects())
            {
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0 && go.GetComponent<Collider>() is not null)
                {
                    float? distance = Hit(ray, go.transform.position, go.transform.lossyScale / 2, nearest);
                    if (distance.HasValue)
                    {
                        nearest = distance.Value;
                        hitInfo.transform = go.transform;
                    }
                }
            }
            return hitInfo.transform is not null;
        }

        private static float? Hit(Ray ray, Vector3 center, Vector3 half, float maxDistance)
        {
            float near = 0, far = maxDistance;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis);
                float min = Axis(center, axis) - Math.Abs(Axis(half, axis)), max = Axis(center, axis) + Math.Abs(Axis(half, axis));
                if (d == 0)
                {
                    if (o < min || o > max)
                    {
                        return null;
                    }
                    continue;
                }
                float t1 = (min - o) / d, t2 = (max - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
                if (near > far)
                {
                    return null;
                }
            }
            return near;
        }

        private static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }
}
