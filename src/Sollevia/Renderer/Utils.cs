using System.IO;
using UnityEngine;


namespace Sollevia.Renderer
{
    public class Utils
    {
        public static void ScreenShot(int pixelWidth, int pixelHeight, string path)
        {
            RenderTexture rt =
                RenderTexture.GetTemporary(pixelWidth, pixelHeight, 0, RenderTextureFormat.ARGB32);
            Camera.main.targetTexture = rt;
            Texture2D image = null;
            try
            {
                Camera.main.Render();

                RenderTexture.active = rt;
                image = new Texture2D(pixelWidth, pixelHeight, TextureFormat.RGB24, false);
                image.ReadPixels(new Rect(0, 0, pixelWidth, pixelHeight), 0, 0);
                image.Apply();

                File.WriteAllBytes(path, image.EncodeToJPG());
            }
            finally
            {
                // Released and reset even when the write fails.
                Camera.main.targetTexture = null;
                RenderTexture.ReleaseTemporary(rt);
                if (image != null)
                {
                    DestroyObject(image);
                }
            }
        }

        /// <summary>
        /// 将系统文件路径转换为 Unity 的绝对资源路径，从assets目录开始到结尾，而不是磁盘上的绝对资源路径
        /// </summary>
        /// <param name="path">若输入的是文件，则路径包括文件名</param>
        public static string TrunToAssetsPath(string path)
        {
            string[] names = path.Split(@"/");
            int count = 0;
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i].Equals("Assets"))
                {
                    count = i;
                    break;
                }
            }

            string subpath = "";
            for (int j = count; j < names.Length; j++)
            {
                // A trailing slash is kept only where the input had one, so a file stays a file.
                if (!names[j].Equals("")) subpath += names[j] + (j < names.Length - 1 ? "/" : "");
            }

            return subpath;
        }

        /// <summary>
        /// 获取路径中倒数第二级的目录名
        /// </summary>
        public static string GetDirectoryName(string directoryPath)
        {
            string[] names = directoryPath.Split("/");
            if (names.Length >= 2)
            {
                return names[names.Length - 2];
            }
            else
            {
                return "";
            }
        }

        public static void DestroyObject(Object obj)
        {
#if UNITY_EDITOR
            Object.DestroyImmediate(obj);
#else
        Object.Destroy(obj);
#endif
        }
    }
}
