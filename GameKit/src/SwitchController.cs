/*
 * One-way switch: the first contact from a Player-layer object turns it on, swaps its sprite,
 * plays a sound and spawns an effect under it. Nothing here turns it off again.
 */
using UnityEngine;

public class SwitchController : MonoBehaviour {
    public bool isOn;
    [SerializeField]
    Sprite onSprite;
    [SerializeField]
    GameObject effectPrefab;

	void OnTriggerEnter2D(Collider2D col) {
        if (!isOn && col.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            isOn = true;
            GetComponent<SpriteRenderer>().sprite = onSprite;
            SoundFXManager.Play("Switch");
            GameKit.GameObjectUtil.CreateGameObject(effectPrefab, gameObject);
        }
	}
}
