/*
 * Runs an eight-step sequencer grid. Awake builds one on/off flag for each child sprite of each
 * row, ToggleCell flips a cell by its flat index, and Update advances a step counter at stepSpeed
 * and recolours every cell. Each step plays the sound of every row whose flag is on in the current
 * column. The flags in elements and the renderers in rowElements share indices, so both lists must
 * keep the same length.
 */
using UnityEngine;
using System.Collections.Generic;

public class App_Music : MonoBehaviour
{
	[System.Serializable]
	public class MusicRow
	{
		public GameObject row;
		[HideInInspector] public List<SpriteRenderer> rowElements;
		[HideInInspector] public List<bool> elements;

		public string soundName = "";

		public void SetAll(bool value)
		{
			for (int i = 0; i < elements.Count; i++)
				elements[i] = value;
		}

		public bool Get(int index)
		{
			// Out-of-range indices read as off rather than throwing.
			if (index < 0 || index >= elements.Count) return false;
			return elements[index];
		}

		public void Set(int index, bool value)
		{
			if (index < 0 || index >= elements.Count) return;
			elements[index] = value;
		}
	}
	public MusicRow[] rows;

	public float stepSpeed = 1f;
	float stepTracked = 0;
	int stepIndex = 0;

	public Color onColor;
	public Color offColor;
	public Color activeOnColour;
	public Color activeOffColour;

	void Awake()
	{
		for (int r = 0; r < rows.Length; r++)
		{
			rows[r].rowElements = new List<SpriteRenderer>();
			rows[r].elements = new List<bool>();

			// Each child of the row object becomes one cell, in child order, starting off.
			for (int j = 0; j < rows[r].row.transform.childCount; j++)
			{
				Transform child = rows[r].row.transform.GetChild(j);
				rows[r].rowElements.Add(child.GetComponent<SpriteRenderer>());
				rows[r].elements.Add(false);
			}

			rows[r].SetAll(false);
		}
	}

	public void ToggleCell(int globalIndex)
	{
		if (rows.Length == 0 || rows[0].rowElements.Count == 0) return;

		// Cells are numbered row by row using the first row's width; with 8 cells per row,
		// globalIndex 13 gives column 5 of row 1.
		int itemsPerRow = rows[0].rowElements.Count;

		int index = globalIndex % itemsPerRow;
		int row = globalIndex / itemsPerRow;

		Vector2Int coord = new Vector2Int(index, row);

		rows[row].Set(index, !rows[row].Get(index));
	}

	public void Step()
	{
		stepIndex++;

		// The step wraps after column 7 whatever the row length.
		if (stepIndex >= 8) stepIndex = 0;

		for (int r = 0; r < rows.Length; r++)
		{
			if (rows[r].elements[stepIndex])
			{
				AudioManager.Singleton.Play(rows[r].soundName);
			}
		}
	}

	public void Update()
	{
		// stepTracked grows by deltaTime times stepSpeed, so at stepSpeed 2 a step fires roughly
		// every half second.
		if (stepTracked > 1f)
		{
			stepTracked = 0f;
			Step();
		}
		else
		{
			stepTracked += Time.deltaTime * stepSpeed;
		}
		
		for (int r = 0; r < rows.Length; r++)
		{
			for (int i = 0; i < rows[r].rowElements.Count; i++)
			{
				// The current step's column uses the active colours, so the playhead shows over
				// both on and off cells.
				if (i == stepIndex)
				{
					if(rows[r].elements[i])
					{
						rows[r].rowElements[i].color = activeOnColour;
					}
					else
					{
						rows[r].rowElements[i].color = activeOffColour;
					}
				}
				else
				{
					if (rows[r].elements[i])
					{
						rows[r].rowElements[i].color = onColor;
					}
					else
					{
						rows[r].rowElements[i].color = offColor;
					}
				}
			}
		}
	}
}
