/*
 * Draws a pie chart into the texture of an Image's sprite, one coloured slice per data value.
 * Initialize supplies the slice colours and UpdateValues supplies the values. Nothing is drawn
 * until both have happened, and the repaint then runs once in the next Update rather than on each
 * call. Each pixel inside the circle takes the colour of the slice its angle falls in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Utils.UI;

namespace Assets.Scripts.UI
{
    public class VTPieChart : MonoBehaviour
    {
        public Image image;

        private bool initialized = false;
        /// <summary>
        /// Marks pending values; Update clears it after drawing, so the texture is written once per
        /// UpdateValues call.
        /// </summary>
        private bool redraw = false;
        private Color[] colors;
        private float[] data;
        private float[] segmentAngles;

        public void Initialize(Color[] userColors)
        {
            colors = userColors;
            initialized = true;
        }

        public void UpdateValues(float[] data)
        {
            // Only the array reference is stored; its values are read when Update draws.
            this.data = data;
            redraw = true;
        }

        void Start()
        {
            Clear();
        }

        void Update()
        {
            if (!initialized || !redraw)
                return;

            Sprite sprite = image.sprite;

            // count sum of data
            float sum = 0;
            foreach (float entry in data)
                sum += entry;

            // With nothing to share, the chart is left empty.
            if (sum == 0)
            {
                Clear();
                redraw = false;
                return;
            }

            // convert to degree
            segmentAngles = new float[data.Length];
            // Each share becomes degrees of a full circle, e.g. data {1, 3} gives 90 and 270.
            for (int i = 0; i < data.Length; i++)
                segmentAngles[i] = data[i] / sum * 360;
            
            // The circle's radius is half the texture width and it is centred in the texture;
            // pixels outside it are cleared.
            int radius = sprite.texture.width / 2;
            var center = new Vector2Int(sprite.texture.width / 2, sprite.texture.height / 2);

            // set the colours
            for (int y = 0; y < sprite.texture.width; y++)
            {
                for (int x = 0; x < sprite.texture.width; x++)
                {
                    Vector2Int current = new Vector2Int(x, y);
                    
                    if(Vector2Int.Distance(current, center) > radius)
                    {
                        sprite.texture.SetPixel(x, y, Color.clear);
                    }
                    else
                    {
                        // Atan2 gives −180 to 180 degrees, and adding 180 maps this to 0–360, e.g.
                        // a pixel straight right of centre gives 0 + 180 = 180.
                        float angle = Mathf.Atan2(current.y - center.y, current.x - center.x) * 180 / (float)System.Math.PI;
                        sprite.texture.SetPixel(x, y, GetPixelColour(angle + 180));
                    }
                }
            }

            sprite.texture.Apply();
            image.sprite = sprite;
            redraw = false;
        }

        /// <summary>
        /// Finds the slice with start &lt; angle ≤ end by summing the slice angles before it. The
        /// last slice ends at exactly 360, so rounding in the sums leaves no gap. An angle of
        /// exactly 0 matches no slice and gets black. colors is indexed by slice, so it needs an
        /// entry for each value. With slices of 90 and 270, angle 45 picks colour 0 and angle 200
        /// picks colour 1.
        /// </summary>
        private Color GetPixelColour(float angle)
        {
            for (int i = 0; i < data.Length; i++)
            {
                float startAngle = 0;
                float endAngle = 0;


                for (int j = 0; j < i; j++)
                    startAngle += segmentAngles[j];

                if (i + 1 == data.Length)
                    endAngle = 360;
                else
                    for (int j = 0; j < i + 1; j++)
                        endAngle += segmentAngles[j];

                if (angle > startAngle && angle <= endAngle)
                    return colors[i];
            }

            return Color.black;
        }

        private void Clear()
        {
            // Clears the texture to transparent: at Start, and when all data values are zero.
            for (int x = 0; x < image.sprite.texture.width; x++)
                for (int y = 0; y < image.sprite.texture.height; y++)
                    image.sprite.texture.SetPixel(x, y, Color.clear);

            image.sprite.texture.Apply();
        }
    }
}
