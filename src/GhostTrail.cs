/*
 * Draws a fading trail behind a sprite. It keeps trailCount child copies of the object's
 * SpriteRenderer and moves them along a history of past positions and rotations. OnEnable rebuilds
 * the copies and fills the histories with the current pose. Each FixedUpdate keeps the copies'
 * sprite and colour in step with the main renderer, and the history advances once every frameDelay
 * steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class GhostTrail : MonoBehaviour
{
	public int trailCount = 3;

	public int frameDelay;

	/// <summary>
	/// Counts fixed steps since the history last advanced.
	/// </summary>
	private int frameDelayTracked;

	public float trailDecay = 0.2f;

	public float initalScale = 0.5f;

	private List<SpriteRenderer> spriteChildren;

	private List<Vector3> positionHistory;

	private List<Quaternion> rotationHistory;

	public Color trailTint;

	private SpriteRenderer mainRenderer;

	public bool useTintAsMainColour;

	private Sprite previousSprite;

	private Color previousCol;

	private void OnEnable()
	{
		frameDelayTracked = 0;
		mainRenderer = GetComponent<SpriteRenderer>();
		if (mainRenderer == null)
		{
			Debug.LogError("GhostTrail: No SpriteRenderer found on the main object.");
			return;
		}
		// Copies from an earlier enable are destroyed before new ones are made.
		if (spriteChildren != null && spriteChildren.Count > 0)
		{
			for (int i = 0; i < spriteChildren.Count; i++)
			{
				Object.Destroy(spriteChildren[i].gameObject);
			}
		}
		spriteChildren = new List<SpriteRenderer>();
		positionHistory = new List<Vector3>();
		rotationHistory = new List<Quaternion>();
		// Each history starts with trailCount copies of the current pose, so every copy starts on
		// the object.
		for (int j = 0; j < trailCount; j++)
		{
			positionHistory.Add(transform.position);
			rotationHistory.Add(transform.rotation);
		}
		for (int k = 0; k < trailCount; k++)
		{
			GameObject copy = new GameObject("GhostTrail_" + k);
			copy.transform.parent = transform;
			copy.transform.localScale = new Vector3(1f, 1f, 1f);
			SpriteRenderer spriteRenderer = copy.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = mainRenderer.sprite;
			spriteRenderer.sortingLayerID = mainRenderer.sortingLayerID;
			// Copy k sorts k + 1 below the main sprite, so older copies draw further back.
			spriteRenderer.sortingOrder = mainRenderer.sortingOrder - (k + 1);
			spriteRenderer.gameObject.layer = gameObject.layer;
			spriteRenderer.maskInteraction = mainRenderer.maskInteraction;
			Color color = mainRenderer.color * trailTint;
			if (useTintAsMainColour)
			{
				color = trailTint;
			}
			// Alpha is scaled by initalScale, then decreased by trailDecay once per copy, floored
			// at 0. With alpha 1, initalScale 0.5 and trailDecay 0.2, the copies get 0.5, 0.3 and
			// 0.1.
			color.a *= initalScale;
			color.a -= trailDecay * k;
			if (color.a < 0f)
			{
				color.a = 0f;
			}
			spriteRenderer.color = color;
			spriteChildren.Add(spriteRenderer);
		}
		previousCol = mainRenderer.color;
		previousSprite = mainRenderer.sprite;
		for (int l = 0; l < spriteChildren.Count; l++)
		{
			spriteChildren[l].transform.position = transform.position;
		}
	}

	private void FixedUpdate()
	{
		if (mainRenderer.sprite != previousSprite)
		{
			for (int i = 0; i < spriteChildren.Count; i++)
			{
				spriteChildren[i].sprite = mainRenderer.sprite;
			}
			previousSprite = mainRenderer.sprite;
		}
		// With the tint as main colour, alphas are recomputed every step. Otherwise they are
		// recomputed only when the main colour changes. Both give the same falloff as OnEnable.
		if (useTintAsMainColour)
		{
			Color color = trailTint;
			color.a *= initalScale;
			for (int j = 0; j < spriteChildren.Count; j++)
			{
				color.a -= (j > 0) ? trailDecay : 0f;
				if (color.a < 0f)
				{
					color.a = 0f;
				}
				spriteChildren[j].color = color;
			}
		}
		else if (mainRenderer.color != previousCol)
		{
			previousCol = mainRenderer.color;
			Color color = mainRenderer.color * trailTint;
			color.a *= initalScale;
			for (int k = 0; k < spriteChildren.Count; k++)
			{
				color.a -= (k > 0) ? trailDecay : 0f;
				if (color.a < 0f)
				{
					color.a = 0f;
				}
				spriteChildren[k].color = color;
			}
		}
		// With frameDelay 0 or 1, the history advances every step; with 3, every third step.
		frameDelayTracked++;
		if (frameDelayTracked >= frameDelay)
		{
			frameDelayTracked = 0;
		}
		else
		{
			return;
		}
		// The newest pose goes in front and the oldest is trimmed, so each list stays at
		// trailCount entries.
		positionHistory.Insert(0, transform.position);
		if (positionHistory.Count > trailCount)
		{
			positionHistory.RemoveAt(positionHistory.Count - 1);
		}
		rotationHistory.Insert(0, transform.rotation);
		if (rotationHistory.Count > trailCount)
		{
			rotationHistory.RemoveAt(rotationHistory.Count - 1);
		}
		for (int l = 0; l < spriteChildren.Count; l++)
		{
			// Copy l takes the pose recorded l advances ago. Between advances the copies are
			// children, so they move rigidly with the object.
			spriteChildren[l].transform.position = positionHistory[l];
			spriteChildren[l].transform.rotation = rotationHistory[l];
		}
	}
}
