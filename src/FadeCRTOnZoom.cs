/*
 * Feeds a zoom-driven value to each material's _FillProgress: it grows by fadeSpeed per second
 * while the main camera's CameraMovement is zoomed in, and drops to 0 otherwise.
 */
using UnityEngine;

public class FadeCRTOnZoom : MonoBehaviour
{
    public float fadeSpeed;

    private float fadeTracked;
    public Material[] crtMaterials;

    private CameraMovement camMove;
    private void Awake()
    {
        camMove = Camera.main.GetComponent<CameraMovement>();
    }
    public void ResetResolution()
    {
        // This only ever lowers the value: 0.4 becomes 0.15, while 0.1 stays.
        if (fadeTracked > 0.15f)
        {
            fadeTracked = 0.15f;
        }

        SetUniforms();
    }

    void Update()
    {
        if (camMove.isZoomedIn())
        {
            fadeTracked += fadeSpeed * Time.deltaTime;
        }
        else
        {
            fadeTracked = 0f;
        }

        SetUniforms();
    }

    private void SetUniforms()
    {
        for (int i = 0; i < crtMaterials.Length; i++)
        {
            crtMaterials[i].SetFloat("_FillProgress", fadeTracked);
        }
    }
}
