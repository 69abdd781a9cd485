// Stand-in for GoogleMobileAds.Common.Utils: makes a texture from image bytes (not Google's code).
using UnityEngine;

namespace GoogleMobileAds.Common
{
    public static class Utils
    {
        public static Texture2D GetTexture2DFromByteArray(byte[] img)
        {
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(img);
            return texture;
        }
    }
}
