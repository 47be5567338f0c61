/*
 * Dialog that swaps its Image background between a standard texture and an overlay texture before
 * showing or hiding.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Dialog
{
    public class PartiallyModalDialogScript : DialogScript
    {
        public Texture2D StandardBackground;
        public Texture2D ModalBackground;
        public const bool partiallyModal = true;

        public void SetVisibility(bool visible, bool useOverlay)
        {
            SetBackground(useOverlay);
            SetVisibility(visible);
        }
        private void SetBackground(bool useOverlay)
        {
            var image = this.GetComponent<Image>();
            // A new sprite is built on each call, and its rectangle uses StandardBackground's size
            // for either texture.
            image.sprite = Sprite.Create(useOverlay ? ModalBackground : StandardBackground, new Rect(0, 0, StandardBackground.width, StandardBackground.height), Vector2.zero);
        }
    }
}
