/*
 * Base dialog behaviour: visibility is the active state of the dialog's own GameObject, and
 * SetVisibility changes that state only when it differs. The modal and partiallyModal flags are
 * only stored here, for other code to read.
 */
using Assets.Scripts.Utils.Log;

namespace Assets.Scripts.UI.Dialog
{
    public class DialogScript : MonoBehaviourWithLog
    {
        public bool modal;
        public bool partiallyModal;

        public bool IsVisible => gameObject.activeSelf;

        public void SetVisibility(bool visible)
        {
            if (visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void Show()
        {
            if (!gameObject.activeSelf)
            {
                gameObject.SetActive(true);
            }
        }

        private void Hide()
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
