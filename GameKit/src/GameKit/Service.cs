namespace GameKit {
using UnityEngine;

/// <summary>
/// 状態を持ちたいコントローラーは継承しましょう。
/// 例えば、保持した値を使って、現在地を確認するLocateServiceが有る。。
/// </summary>
public abstract class Service : MonoBehaviour {
}
}
