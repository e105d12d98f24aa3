/*
 * Gives parallax by moving a background camera at half the battle camera's x, and keeps a row of
 * randomly placed clouds around it. UpdateByBattleCamera, called from BattleCamera, adds a new
 * cloud when the last one is within 20 units ahead. Otherwise it recycles the oldest cloud once
 * that cloud is 20 units behind. mClouds stays ordered left to right, oldest first. OnDisable
 * destroys every child of the Clouds root and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundCameraController : MonoBehaviour
{
    private Transform mCloudsRoot;

    [SerializeField]
    private GameObject[] cloudPrefabs;

    private List<GameObject> mClouds = new List<GameObject>();

    [SerializeField]
    private float interval = 10f;

    void Awake()
    {
        mCloudsRoot = transform.parent.FindChild("Clouds");
    }

    void OnDisable()
    {
        foreach (Transform child in mCloudsRoot)
        {
            Destroy(child.gameObject);
        }
        mClouds.Clear();
    }

    public void UpdateByBattleCamera(Vector3 battleCameraPosition)
    {
        // Half the battle camera's x makes the background scroll at half speed; for example,
        // battle x 30 gives 15.
        var pos = new Vector3(battleCameraPosition.x * 0.5f, transform.localPosition.y, transform.localPosition.z);
        transform.localPosition = pos;

        if (mClouds.Count == 0)
        {
            pushBackCloud();
        }
        else
        {
            // The last list entry is the rightmost cloud, and each call adds or recycles at most
            // one cloud.
            GameObject less = mClouds[mClouds.Count - 1];
            if (less.transform.position.x < pos.x + 20f)
            {
                pushBackCloud();
            }
            else
            {
                GameObject more = mClouds[0];
                if (more.transform.position.x < pos.x - 20f)
                {
                    mClouds.RemoveAt(0);
                    // The oldest cloud object is reused and placed after the current last one, so
                    // no new instance is created.
                    pushBackCloud(more);
                }
            }
        }
    }

    private void pushBackCloud()
    {
        GameObject cloud = (GameObject)Instantiate(cloudPrefabs[Random.Range(0, cloudPrefabs.Length)]);
        cloud.transform.parent = mCloudsRoot;
        cloud.layer = LayerMask.NameToLayer("Background");
        pushBackCloud(cloud);
    }

    private void pushBackCloud(GameObject obj)
    {
        float x = 0;

        if (mClouds.Count > 0)
        {
            GameObject previous = mClouds[mClouds.Count - 1];
            // Each cloud sits interval plus 0 to 1 units right of the previous one; the first
            // starts 20 units left of the camera.
            x = previous.transform.localPosition.x + interval + Random.Range(0f, 1f);
        }
        else
        {
            x = transform.localPosition.x - 20f;
        }

        float zValue = Random.Range(0f, 1f);

        // zValue ties depth to alpha: zValue 0 gives z 5 and alpha 0.2, zValue 1 gives z 16.8 and
        // alpha 0.1, and 0.5 gives z 10.9 and alpha 0.15. y is random between -5 and 5.
        obj.transform.localPosition = new Vector3(x, Random.Range(0f, 10f) - 5f, Mathf.Lerp(5f, 16.8f, zValue));

        SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
        renderer.color = new Color(renderer.color.r, renderer.color.g, renderer.color.b, Mathf.Lerp(0.2f, 0.1f, zValue));

        mClouds.Add(obj);
    }
}
