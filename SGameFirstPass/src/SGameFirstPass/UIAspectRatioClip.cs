/*
 * Crops a RawImage's UV rect once on Start, so an image of the given pixel size fills the screen
 * without stretching, trimming equal amounts from both ends of the overflowing axis.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SGameFirstPass
{
    public class UIAspectRatioClip : MonoBehaviour
    {
        public RawImage image;
        public int rawImageWidth;
        public int rawImageHeight;

        // Use this for initialization
        private void Start()
        {
            resizeImage();
        }

        private void resizeImage()
        {
            if (image == null)
            {
                return;
            }

            int screenWidth = Screen.width;
            int screenHeight = Screen.height;

            // Compares aspect ratios without division: a 1920x1080 image on a 2400x1080 screen
            // gives 2,592,000 > 2,073,600, so height is trimmed to 864 visible rows, V = 0.8,
            // offset 0.1.
            if (screenWidth * rawImageHeight > screenHeight * rawImageWidth)
            {
                // 按宽比例缩放
                int actualHeight = (rawImageWidth * screenHeight) / screenWidth;
                float actualV = (float)actualHeight / (float)rawImageHeight;

                image.uvRect = new Rect(0.0f, (1.0f - actualV) / 2.0f, 1.0f, actualV);
            }
            else
            {
                // 按高比例缩放
                int actualWidth = (rawImageHeight * screenWidth) / screenHeight;
                float actualU = (float)actualWidth / (float)rawImageWidth;

                image.uvRect = new Rect((1.0f - actualU) / 2.0f, 0.0f, actualU, 1.0f);
            }
        }
    }
}
