/*
 * Resizes a RawImage to the largest size that fits a box while keeping its texture's aspect ratio.
 */
using UnityEngine;
using UnityEngine.UI;

public static class FixAspectExtensions
{
	// 渡されたTextureに従って、RectTransformを調整する
	public static void FixAspect(this RawImage image)
	{
		FixAspect(image, image.rectTransform.rect.size);
	}

	// 渡されたTextureとOriginalSizeに従って、RectTransformを調整し、fixsizeを返す
	public static Vector2 FixAspect(this RawImage image, Vector3 originalSize)
	{
		// 縦横ピクセル数を取得
		var size = new Vector2(image.texture.width, image.texture.height); 
		// 拡大率を計算
		var normalizedScale = originalSize.y / size.y;
		var normalizedScale2 = originalSize.x / size.x;
		// imageに調整後のサイズを設定し、返す
		var fixsize = size * Mathf.Min(normalizedScale, normalizedScale2);
		// 親コンポーネントのアンカーの距離
		var AnchorDis = image.rectTransform.anchorMax - image.rectTransform.anchorMin;
		// 親コンポーネントのサイズ
		var ParentSize = (image.transform.parent as RectTransform).rect.size;
		// 調整後のサイズ
		image.rectTransform.sizeDelta = fixsize - ParentSize * AnchorDis;
		return image.rectTransform.rect.size;
	}
}
