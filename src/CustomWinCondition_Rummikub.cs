/*
 * Checks rows of OrderedRegion tiles for a Rummikub-style arrangement. Each row is a number run
 * (one shared secondary index and primary indexes stepping by 1) or a colour run (one shared
 * primary index). Every row must share the first row's type, and colour-run rows must also repeat
 * the first row's exact secondary order. The result is 0 for colour runs, 1 for number runs, and
 * -1 for anything else, including while a pickup is held or a row is missing or has under four
 * slots.
 */
using System.Linq;
using UnityEngine;

public class CustomWinCondition_Rummikub : CustomWinCondition
{
    private enum RowType
    {
        Unknown,
        ColourRun,
        NumberRun
    }

    public GameObject[] rows;

    public override int Evaluate()
    {
        if (rows == null || rows.Length == 0)
        {
            return -1;
        }

        if (PickupManager.Singleton.targetPickup != null)
        {
            return -1;
        }

        RowType? expectedType = null;
        int[] expectedSecondaryIndexes = null;

        foreach (GameObject rowObj in rows)
        {
            if (rowObj == null)
            {
                return -1;
            }

            OrderedRegion region = rowObj.GetComponent<OrderedRegion>();
            // Counts slots before empty ones are filtered out, so a row with empty slots can pass
            // here with fewer tiles.
            if (region == null || region.pickups == null || region.pickups.Count < 4)
            {
                return -1;
            }

            if (region.heldPickup != null)
            {
                return -1;
            }

            Pickup[] pickups = region.pickups
                .Where(pn => pn.pickup != null)
                .Select(pn => pn.pickup)
                .ToArray();

            int[] primaryValues = pickups.Select(p => p.index).ToArray();
            int[] secondaryValues = pickups.Select(p => p.secondaryIndex).ToArray();

            // E.g. primaries [3,4,5,6] with secondaries [2,2,2,2] give sameSecondary and
            // consecutive; [5,5,5,5] with [0,1,2,3] gives samePrimary.
            bool sameSecondary = secondaryValues.Distinct().Count() == 1;
            bool consecutive = IsConsecutive(primaryValues);
            bool samePrimary = primaryValues.Distinct().Count() == 1;

            RowType rowType = RowType.Unknown;
            
            // The number run is tested first; a row with one primary and one secondary fails
            // IsConsecutive (step 0) and counts as a colour run.
            if (sameSecondary && consecutive)
            {
                rowType = RowType.NumberRun;
            }
            else if (samePrimary)
            {
                rowType = RowType.ColourRun;
            }
            else
            {
                return -1;
            }

            if (expectedType == null)
            {
                expectedType = rowType;
                if (rowType == RowType.ColourRun)
                {
                    // The first colour row fixes the secondary order; e.g. [0,1,2,3] then
                    // [0,1,3,2] returns -1.
                    expectedSecondaryIndexes = secondaryValues.ToArray();
                }
            }
            else
            {
                if (expectedType != rowType)
                {
                    return -1;
                }

                if (rowType == RowType.ColourRun)
                {
                    if (!expectedSecondaryIndexes.SequenceEqual(secondaryValues))
                    {
                        return -1;
                    }
                }
            }
        }

        if(expectedType == RowType.ColourRun)
        {
            return 0;
        } else if(expectedType == RowType.NumberRun)
        {
            return 1;
        }

        return -1;
    }

    /// <summary>
    /// Uses the absolute difference, so descending runs such as 7,6,5,4 also count; arrays shorter
    /// than two are never consecutive.
    /// </summary>
    private bool IsConsecutive(int[] arr, int step = 1)
    {
        if (arr == null || arr.Length < 2)
        {
            return false;
        }

        for (int i = 1; i < arr.Length; i++)
        {
            if (Mathf.Abs(arr[i] - arr[i - 1]) != step)
            {
                return false;
            }
        }

        return true;
    }
}
