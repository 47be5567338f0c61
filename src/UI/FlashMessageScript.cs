using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Shows a short message in its child Text for a few seconds.
    /// </summary>
    public class FlashMessageScript : MonoBehaviour
    {
        private const float ShowSeconds = 3f;

        private Text message;

        private void Awake()
        {
            message = GetComponentInChildren<Text>();
            Hide();
        }

        /// <summary>
        /// Shows the text; it hides again after a few seconds, counted from the last call.
        /// </summary>
        public void ShowFlashMessage(string text)
        {
            CancelInvoke("Hide");
            message.text = text;
            message.gameObject.SetActive(true);
            Invoke("Hide", ShowSeconds);
        }

        /// <summary>
        /// Hides the message at once.
        /// </summary>
        public void Hide()
        {
            CancelInvoke("Hide");
            message.gameObject.SetActive(false);
        }
    }
}
