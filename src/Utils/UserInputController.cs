using UnityEngine;

namespace Assets.Scripts.Utils
{
    /// <summary>
    /// Takes the user's input on the training view; the menu turns it off while a panel covers it.
    /// </summary>
    public class UserInputController : MonoBehaviour
    {
    }
}
