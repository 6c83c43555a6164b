// Stand-in for Unity's textures: Texture, Texture2D and RenderTexture keep their pixels (row 0 at
// the bottom), Graphics.Blit scales a source into a target by bilinear sampling at pixel centres,
// and ReadPixels copies from RenderTexture.active. Sampling wraps (repeat), as a new texture does.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        internal Color32[] data;
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }

        protected Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            data = new Color32[width * height];
        }

        /// <summary>Bilinear sample at normalized (u, v); texel centres sit at (i + 0.5) / size.</summary>
        internal Color Sample(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color At(int i, int j) => data[Wrap(j, height) * width + Wrap(i, width)];
            var bottom = Color.Lerp(At(x0, y0), At(x0 + 1, y0), fx);
            var top = Color.Lerp(At(x0, y0 + 1), At(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        static int Wrap(int i, int n) => ((i % n) + n) % n;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { format = textureFormat; }

        public Color32[] GetPixels32(int miplevel = 0) => (Color32[])data.Clone();
        public void SetPixels32(Color32[] colors, int miplevel = 0) => Array.Copy(colors, data, data.Length);
        public Color GetPixelBilinear(float u, float v) => Sample(u, v);

        /// <summary>Copies the rect of the active RenderTexture to (destX, destY), clipped to this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j, dx = destX + i, dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    data[dy * width + dx] = rt.data[sy * rt.width + sx];
                }
        }

        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth) : base(width, height) { }

        /// <summary>Lets the pixels go: the texture keeps its size and reads blank afterwards.</summary>
        public void Release() => data = new Color32[width * height];
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int j = 0; j < dest.height; j++)
                for (int i = 0; i < dest.width; i++)
                    dest.data[j * dest.width + i] = source.Sample((i + 0.5f) / dest.width, (j + 0.5f) / dest.height);
        }
    }
}
