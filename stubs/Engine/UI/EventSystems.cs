// Stand-in of the Unity engine's UnityEngine.EventSystems: UIBehaviour and pointer clicks.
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
    }

    /// <summary>A component that takes clicks.</summary>
    public interface IPointerClickHandler
    {
        /// <summary>The object was clicked.</summary>
        void OnPointerClick(PointerEventData eventData);
    }
}
