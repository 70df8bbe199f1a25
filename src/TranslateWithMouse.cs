/*
 * Each frame, eases 95% of the way toward the start position shifted by the cursor's offset from
 * the camera times scaler, keeping z at 0.
 */
using UnityEngine;

public class TranslateWithMouse : MonoBehaviour
{

    Vector3 initalPos;
    public float scaler;
    private void Awake()
    {
        initalPos = transform.position;
    }

    private void Update()
    {
        Vector3 newPos = Vector3.Lerp(transform.position, initalPos + (GameMenuManager.Singleton.GetCursorPosition() - Camera.main.transform.position) * scaler, 0.95f); ;
        newPos.z = 0f;
        transform.position = newPos;

    }
}
