/*
 * Context-menu tool that deletes all children, then lays out chipCount chip prefabs as children in
 * a horizontal row centred on this transform.
 */
using UnityEngine;

public class DistributeChips : MonoBehaviour
{
    public int chipCount = 30;
    public GameObject chipPrefab;

    public float chipSpacing;

    [ContextMenu("Call DoDistributeChips()")]
    public void DoDistributeChips()
    {
        // Removes from the last child down, so indexes stay valid while children disappear.
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            DestroyImmediate(transform.GetChild(i).gameObject);
        }

        // E.g. 30 chips at spacing 0.5 span 14.5 units, so the first chip sits 7.25 units left of
        // centre.
        float totalWidth = (chipCount - 1) * chipSpacing;

        Vector3 startPos = transform.position - new UnityEngine.Vector3(totalWidth / 2, 0, 0);

        for (int i = 0; i < chipCount; i++)
        {
            Vector3 pos = startPos + new Vector3(i * chipSpacing, 0, 0);
            Instantiate(chipPrefab, pos, Quaternion.identity, transform);
        }
    }
}
