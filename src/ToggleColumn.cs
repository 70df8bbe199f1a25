/*
 * One column of selectable rows with a sliding indicator. PressColumn records the chosen row and
 * restarts a 0-to-1 timer that Update advances by lerpSpeed per second. Update swaps the indicator
 * sprite just after the start and moves the indicator with an elastic ease from where it was to
 * the row. IsCorrectIndex compares the chosen row with correctIndex, and SetToCorrectIndex jumps
 * there without animating.
 */
using UnityEngine;

public class ToggleColumn : MonoBehaviour
{
    public Sprite[] onSprites;
    public Sprite[] offSprites;

    public SpriteRenderer[] srs;
    public Transform indicator;
    public float lerpSpeed;

    float lerpTimeTracked;

    int previousIndex;
    Vector3 indicatorPrevPos;
    int newIndex;

    public int correctIndex;
    public int initalIndex;
    public bool canBeInteractedWith = true;

    public void SetCanBeInteractedWith(bool state)
    {
        canBeInteractedWith = state;
    }

    public void SetColour(Color colour)
    {
        indicator.GetComponentInChildren<SpriteRenderer>().color = colour;
    }

    /// <summary>
    /// Passing -1, the default, uses correctIndex; setting both indices keeps Update from showing a
    /// sprite swap.
    /// </summary>
    public void SetToCorrectIndex(int indexOverride = -1)
    {
        if(indexOverride == -1)
        {
            indexOverride = correctIndex;
        }
        newIndex = indexOverride;
        previousIndex = indexOverride;
        float newY = srs[indexOverride].transform.position.y;
        indicator.GetComponentInChildren<SpriteRenderer>().sprite = onSprites[indexOverride];


        indicator.transform.position = new Vector3(indicator.transform.position.x, newY, indicator.transform.position.z);
    }
    public bool IsCorrectIndex()
    {
        return newIndex == correctIndex;
    }

    public void Awake()
    {
        //reset to off
        for(int x = 0; x < srs.Length; x ++)
        {
            srs[x].sprite = offSprites[x];
        }

        newIndex = 0;

        previousIndex = 0;
        // A value of 1 means no move is running, so Update holds the indicator on its row because
        // EaseOutElastic(1) is exactly 1.
        lerpTimeTracked = 1f;

        SetToCorrectIndex(initalIndex);
    }


    public void PressColumn(int index)
    {
        if(!canBeInteractedWith)
        {
            return;
        }

        // The sound name comes from the row index; for example, index 2 plays PhoneTapRow2.
        AudioManager.Singleton.Play("PhoneTapRow" + index.ToString());

        previousIndex = newIndex;
        newIndex = index;
        lerpTimeTracked = 0f;

        indicatorPrevPos = indicator.transform.position;
    }

    public void Jolt()
    {
        indicator.GetComponentInChildren<Animator>().SetTrigger("Jolt");
    }

    public void Update()
    {
        if (lerpTimeTracked < 1f)
        {
            lerpTimeTracked += Time.deltaTime * lerpSpeed;

            // With lerpSpeed 5, the timer passes 0.1 after about 0.02 seconds, so the old row's
            // sprite lingers only briefly.
            if (lerpTimeTracked > 0.1f)
            {
                indicator.GetComponentInChildren<SpriteRenderer>().sprite = onSprites[newIndex];
            }
            else
            {
                indicator.GetComponentInChildren<SpriteRenderer>().sprite = onSprites[previousIndex];
            }
        }
        else
        {
            previousIndex = newIndex;
            lerpTimeTracked = 1.0f;
        }

        // Mathf.Lerp clamps its t to 0..1, so the elastic swings above 1 are flattened while the
        // dips below 1 still show as a bounce back.
        float finalOutVal = Utility.EaseOutElastic(lerpTimeTracked);

        // Smoothly move the indicator
        float newY = Mathf.Lerp(indicatorPrevPos.y, srs[newIndex].transform.position.y, finalOutVal);
        indicator.transform.position = new Vector3(indicator.transform.position.x, newY, indicator.transform.position.z);
    }
}
