/*
 * Each frame, sets the image's anchors so it keeps targetAspect inside the screen, centred with
 * empty bars on the spare sides.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class MaintainAspect : MonoBehaviour
{

    public float targetAspect = 16f / 9f;
    RawImage img;

    void Awake()
    {
        img = GetComponent<RawImage>();
    }

    void Update()
    {

        float screenAspect = (float)Screen.width / Screen.height;

        if (screenAspect > targetAspect)
        {
            /* FIT TO HEIGHT (PILLARBOX) */
            float scale = targetAspect / screenAspect;
            // A 2:1 screen with a 16:9 target gives a scale of 0.889, so the anchors run from x
            // 0.056 to 0.944.
            img.rectTransform.anchorMin = new Vector2((1f - scale) / 2, 0);
            img.rectTransform.anchorMax = new Vector2((1f + scale) / 2, 1);
        }
        else
        {
            /* FIT TO WIDTH (LETTERBOX) */
            float scale = screenAspect / targetAspect;
            // A 4:3 screen gives a scale of 0.75, so the anchors run from y 0.125 to 0.875.
            img.rectTransform.anchorMin = new Vector2(0, (1f - scale) / 2);
            img.rectTransform.anchorMax = new Vector2(1, (1f + scale) / 2);
        }

    }

}
