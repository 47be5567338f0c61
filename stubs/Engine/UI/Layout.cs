// Stand-in of the Unity engine's UI layout and effects: layout groups, CanvasScaler, Shadow, Outline.
// They keep their values; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Lays out its children.</summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        /// <summary>Padding inside the group.</summary>
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>Where the children sit.</summary>
        public TextAnchor childAlignment { get; set; }
    }

    /// <summary>Lays out children in a row or column.</summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        /// <summary>Gap between children.</summary>
        public float spacing { get; set; }
    }

    /// <summary>Lays out children in a row.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays out children in a column.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    /// <summary>Lays out children in a grid.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        /// <summary>What fixes the grid's shape.</summary>
        public enum Constraint
        {
            /// <summary>As many as fit.</summary>
            Flexible,
            /// <summary>constraintCount columns.</summary>
            FixedColumnCount
        }

        /// <summary>Size of a cell.</summary>
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);

        /// <summary>What fixes the grid's shape.</summary>
        public Constraint constraint { get; set; }

        /// <summary>Number of columns when fixed.</summary>
        public int constraintCount { get; set; } = 2;
    }

    /// <summary>Scales a canvas to the screen.</summary>
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>Resolution the layout is designed for.</summary>
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    /// <summary>A drop shadow of a graphic.</summary>
    public class Shadow : UIBehaviour
    {
        /// <summary>Colour of the effect.</summary>
        public Color effectColor { get; set; } = new Color(0, 0, 0, 0.5f);
    }

    /// <summary>An outline of a graphic.</summary>
    public class Outline : Shadow
    {
    }
}
