// Stand-in of the Unity UI Extensions plug-in's HorizontalScrollSnap: a pager whose pages are the
// children of its first child (the content); a page change is immediate and raises its events.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    /// <summary>Shows one page of a horizontal row of pages.</summary>
    public class HorizontalScrollSnap : MonoBehaviour
    {
        /// <summary>The pages as the owner lists them (kept by the owner).</summary>
        public GameObject[] ChildObjects = new GameObject[0];

        /// <summary>Raised when a page change starts.</summary>
        public UnityEvent OnSelectionChangeStartEvent = new UnityEvent();

        /// <summary>Raised with the new page index when the page changed.</summary>
        public UnityEvent<int> OnSelectionPageChangedEvent = new UnityEvent<int>();

        /// <summary>Raised with the page index when a page change has ended.</summary>
        public UnityEvent<int> OnSelectionChangeEndEvent = new UnityEvent<int>();

        /// <summary>Index of the page shown.</summary>
        public int CurrentPage { get; private set; }

        private Transform Content => transform.GetChild(0);

        /// <summary>Shows page screenIndex (ignored outside the pages).</summary>
        public void GoToScreen(int screenIndex)
        {
            if (screenIndex < 0 || screenIndex >= Content.childCount)
            {
                return;
            }
            OnSelectionChangeStartEvent.Invoke();
            CurrentPage = screenIndex;
            OnSelectionPageChangedEvent.Invoke(CurrentPage);
            OnSelectionChangeEndEvent.Invoke(CurrentPage);
        }

        /// <summary>Shows the next page, if any.</summary>
        public void NextScreen() => GoToScreen(CurrentPage + 1);

        /// <summary>Adds a page at the end.</summary>
        public void AddChild(GameObject page) => page.transform.SetParent(Content);

        /// <summary>Takes page index out of the pager.</summary>
        public void RemoveChild(int index, out GameObject page)
        {
            page = Content.GetChild(index).gameObject;
            page.transform.SetParent(null);
            CurrentPage = Mathf.Max(0, Mathf.Min(CurrentPage, Content.childCount - 1));
        }

        /// <summary>Takes every page out of the pager.</summary>
        public void RemoveAllChildren(out GameObject[] pages)
        {
            pages = new GameObject[Content.childCount];
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i] = Content.GetChild(0).gameObject;
                pages[i].transform.SetParent(null);
            }
            CurrentPage = 0;
        }
    }
}
