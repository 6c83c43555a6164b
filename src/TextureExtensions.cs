/*
 * Converts textures on the GPU by drawing them into a temporary RenderTexture and reading it back
 * into a readable Texture2D. It also rescales a Texture2D by bilinear sampling on the CPU.
 */
using UnityEngine;

public static class TextureExtensions
{
    public static Texture2D ToTexture2D(this Texture self)
    {
        // RenderTexture
        var renderTexture = new RenderTexture(self.width, self.height, 32);
        Graphics.Blit(self, renderTexture);

        // RenderTextureからTexture2Dへ変換
        var previous = RenderTexture.active;
        // ReadPixels reads from the active RenderTexture, so this one is swapped in here and the
        // previous one is restored afterwards.
        RenderTexture.active = renderTexture;
        var texture2d = new Texture2D(self.width, self.height, TextureFormat.RGBA32, false);
        var rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
        texture2d.ReadPixels(rect, 0, 0);
        texture2d.Apply();
        RenderTexture.active = previous;
        renderTexture.Release();
        return texture2d;
    }

    public static Texture2D ScaleTexture(Texture2D source, int targetWidth, int targetHeight)
    {
        // Mipmaps are requested, but only level 0 is written; Apply then rebuilds the other levels
        // from it.
        Texture2D result = new Texture2D(targetWidth, targetHeight, source.format, true);
        Color32[] rpixels = result.GetPixels32(0);
        // The width terms cancel to 1/targetWidth, which is one step per output pixel in UV space.
        float incX = (1.0f / source.width) * ((float)source.width / targetWidth);
        float incY = (1.0f / source.height) * ((float)source.height / targetHeight);
        for (int px = 0; px < rpixels.Length; px++)
        {
            // Pixels run row by row: with targetWidth 4, px 5 samples u 0.25 on row 1.
            rpixels[px] = source.GetPixelBilinear(incX * ((float)px % targetWidth),
                     incY * Mathf.Floor(px / targetWidth));
        }
        result.SetPixels32(rpixels, 0);
        result.Apply();
        return result;
    }

    public static Texture2D BakingResizeTex2D(Texture2D tex2d, int orgWidth, int orgHeight, int distWidth, int distHeight)
    {
        //現在のRenderTextureを一時的に退避
        var currentRenderTexture = RenderTexture.active;

        //送られるが、縮小するサイズのサイズのRenderTextureを作成
        RenderTexture renderTexture = new RenderTexture(distWidth, distHeight, 32);
        //一時的にそのRenderTextureにコピー
        Graphics.Blit(tex2d, renderTexture);

        //リサイズするTexture2D
        Texture2D destTexture = new Texture2D(orgWidth, orgHeight, TextureFormat.RGBA32, false);
        //作成したRenderTextureをアクティブ化
        RenderTexture.active = renderTexture;

        //範囲を指定して、RenderTextureから読み込み
        var rect = new Rect(0, 0, renderTexture.width, renderTexture.height);
        // The distWidth by distHeight image is centered in the orgWidth by orgHeight texture;
        // 100x100 with 60x40 gives offsets 20 and 30.
        destTexture.ReadPixels(rect, (int)((orgWidth - renderTexture.width) * 0.5f), (int)((orgHeight - renderTexture.height) * 0.5f));
        destTexture.Apply();
        //読み込みを終えたらRenderTextureのアクティブ化を解除
        RenderTexture.active = currentRenderTexture;
        //RenderTextureを解放
        renderTexture.Release();

        return destTexture;
    }
}
