/*
 * Tests 2D physics overlaps at this object's position against a layer mask, and reports whether it
 * touches ground, the conveyor speed beneath it and whether that surface is ice. Awake builds the
 * mask from the layer names, and all three queries read it. IsColliding uses a point when radius
 * is zero and a circle otherwise; the other two queries always test a single point.
 */
using UnityEngine;

public class GroundSensor : MonoBehaviour
{
    // 衝突を判定する半径(地面に埋めて使うので0でＯＫ)
    [SerializeField]
    private float radius;
    [SerializeField]
    // 衝突を判定する対象のレイヤー名リスト（インスペクタで設定する）
    private string[] TargetLayerNames;
    // レイヤー名リストから生成したレイヤーマスク情報
    private int mTargetLayers;
    private void Awake()
    {
        // 対象レイヤー名をレイヤーマスクに変換
        foreach (var layerName in TargetLayerNames)
        {
            // Each name sets its layer's bit, so layer 8 adds 1 << 8 = 256.
            mTargetLayers |= 1 << LayerMask.NameToLayer(layerName);
        }
    }
    // 衝突しているか？
    public bool IsColliding()
    {
        // 半径０で衝突判定（地面に埋めて使うので半径０で可）
        if (radius == 0f)
        {
            // 点衝突検出
            // 第1引数：位置
            // 第2引数：衝突対象とするレイヤーマスク
            return Physics2D.OverlapPoint(transform.position, mTargetLayers);
        }
        // The radius is scaled by the larger world scale axis, so radius 0.5 at scale (2, 1) gives
        // r = 1.
        var r = radius * Mathf.Max(transform.lossyScale.x, transform.lossyScale.y);
        // The circle center is raised by r, so its lowest point sits on the transform position.
        Vector2 pos = Vector2.up * r + new Vector2(transform.position.x, transform.position.y);

        // 半径付き衝突検出
        // 第1引数：位置
        // 第2引数：半径
        // 第3引数：衝突対象とするレイヤーマスク
        return Physics2D.OverlapCircle(pos, r, mTargetLayers);
    }
    public float ConveyerVelocity()
    {
        Collider2D col = Physics2D.OverlapPoint(transform.position, mTargetLayers);
        if (col != null)
        {
            ConveyerController conveyer = col.GetComponent<ConveyerController>();
            if (conveyer != null)
            {
                return conveyer.velocityX;
            }
        }
        // Zero when nothing is hit or the hit collider has no ConveyerController.
        return 0;
    }
    public bool IsOnIce()
    {
        Collider2D col = Physics2D.OverlapPoint(transform.position, mTargetLayers);
        if (col != null)
        {
            return col.GetComponent<IceController>() != null;
        }
        return false;
    }
}
