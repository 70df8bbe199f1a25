/*
 * Turns a linked mirror while Rotate keeps being called, and shows the on sprite only as long as
 * those calls continue.
 */
using UnityEngine;

public class MirrorControl : MonoBehaviour
{
    public Transform mirror;
    public float rotateSpeed;
    private bool rotating;
    private SpriteRenderer sr;
    public Sprite onSprite;
    public Sprite offSprite;

    bool clearNextFrame = false;

    private void OnEnable()
    {
        sr = GetComponent<SpriteRenderer>();
        clearNextFrame = false;
    }

    public void Update()
    {
        if(clearNextFrame)
        {
            clearNextFrame = false;
            sr.sprite = offSprite;
        }
        // Seeing the on sprite arms a reset for the next Update. A Rotate call before then clears
        // the flag, so the sprite returns to off one Update after the calls stop.
        if(sr.sprite == onSprite)
        {
            clearNextFrame = true;
        }
    }

    public void Rotate()
    {
        if (mirror == null) { return; }
        sr.sprite = onSprite;
        clearNextFrame = false; // reset
        mirror.transform.Rotate(new Vector3(0, 0, rotateSpeed * Time.deltaTime));
    }
}
