/*
 * Dialog that exposes a message text and one button for other code to fill.
 */
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class ErrorDialogScript : DialogScript
    {
        public Text message;
        public Button button;
    }
}
