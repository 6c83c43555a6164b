/*
 * Adds a BoxCollider sized to enclose every enabled renderer under this object, measured in the
 * object's own local space.
 */
using UnityEngine;

public class SurroundBoxCollider : MonoBehaviour
{
    void Start()
    {
        //初期状態退避
        var pos = transform.position;
        var rot = transform.rotation;
        var scale = transform.localScale;

        //移動・回転・スケールを初期化
        transform.position = new Vector3(0, 0, 0);
        transform.rotation = Quaternion.Euler(0, 0, 0);
        transform.localScale = new Vector3(1, 1, 1);

        //バウンズ作成
        var bounds = new Bounds();
        var renderers = GetComponentsInChildren<Renderer>();

        if (renderers.Length > 0)
        {
            //有効なレンダラを探す
            foreach (var renderer in renderers)
            {
                // Seeding from the first enabled renderer keeps the default zero box at the origin
                // out of the union; with no enabled renderer, the collider gets size zero at the
                // origin.
                if (renderer.enabled)
                {
                    bounds = renderer.bounds;
                    break;
                }
            }

            //子孫すべてのバウンズを含むバウンズを作成
            foreach (var renderer in renderers)
            {
                if (renderer.enabled)
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }
        }

        //コライダを作成
        var boxCollider = gameObject.AddComponent<BoxCollider>();
        boxCollider.center = bounds.center;
        boxCollider.size = bounds.size;

        //パラメータを退避した状態から復元
        transform.position = pos;
        transform.rotation = rot;
        transform.localScale = scale;
    }
}
