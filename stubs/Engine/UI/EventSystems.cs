// Stand-in of the Unity engine's UnityEngine.EventSystems: UIBehaviour, pointer clicks and drags.
namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>Unity message: before the first Update.</summary>
        protected virtual void Start()
        {
        }

        /// <summary>Unity message: the RectTransform's size changed.</summary>
        protected virtual void OnRectTransformDimensionsChange()
        {
        }
    }

    /// <summary>Data of a pointer event.</summary>
    public class PointerEventData
    {
        /// <summary>Screen position of the pointer.</summary>
        public Vector2 position { get; set; }
    }

    /// <summary>A component that takes clicks.</summary>
    public interface IPointerClickHandler
    {
        /// <summary>The object was clicked.</summary>
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>A component that takes the start of a drag.</summary>
    public interface IBeginDragHandler
    {
        /// <summary>A drag started on the object.</summary>
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>A component that follows a drag.</summary>
    public interface IDragHandler
    {
        /// <summary>The pointer moved while dragging.</summary>
        void OnDrag(PointerEventData eventData);
    }

    /// <summary>A component that takes the end of a drag.</summary>
    public interface IEndDragHandler
    {
        /// <summary>The drag ended.</summary>
        void OnEndDrag(PointerEventData eventData);
    }
}
