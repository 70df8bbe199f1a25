/*
 * Plays a colour-memory game on world sprite buttons as a state machine. In PreGame only button 0
 * is lit; pressing it starts a sequence of 0 plus one random pick. Update flashes the sequence
 * during Showing, then PressButton checks each press during Selecting, lengthening the sequence
 * after each correct round and returning to PreGame on a miss. Enough rounds lead through
 * DoComplete, where the cage shakes for cageShakeLength, to Complete, which saves a key flag;
 * OnEnable goes straight to Complete when either key flag is already saved.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class App_SimonSays : MonoBehaviour
{
	public enum SimonSaysState
	{
		PreGame,
		Showing,
		Selecting,
		DoComplete,
		Complete
	}

	public int maxCorrectSets = 10;

	/// <summary>
	/// Per-button lockout seconds after a press; Update counts them down and shows offSprite while
	/// they are positive.
	/// </summary>
	List<float> buttonDeactiveTime;

	public SpriteRenderer[] buttons;

	public Color[] buttonColours;

	public int[] buttonBeepSoundIndex;

	public Color offColour;

	public Sprite onSprite;
	public Sprite offSprite;

	public float buttonDeactiveLength;
	public float flashLength;
	float flashLengthTracked;

	public Animator shakeAnimator;

	SimonSaysState gameState;

	public Transform barToScale;

	int sequenceIndex;

	int correctSets;

	public float cageShakeLength = 3;

	float doCompleteTimer;

	public Animator cageAnimator;

	public void TapCage()
	{
		if(gameState == SimonSaysState.DoComplete || gameState == SimonSaysState.Complete)
		{
			return;
		}

		cageAnimator.SetTrigger("Tap");
	}

	void OnEnable()
	{
		buttonDeactiveTime = new List<float>();
		for(int i = 0; i < buttons.Length; i++)
		{
			buttonDeactiveTime.Add(0f);
		}

		sequence = new List<int>();

		Random.InitState(Random.Range(0, 100));
		if (SaveManager.keyComputer || SaveManager.keyCageBrokenComputer)
		{
			SetState(SimonSaysState.Complete);
		}
		else
		{
			SetState(SimonSaysState.PreGame);
		}

		doCompleteTimer = 0;
	}
	
	/// <summary>
	/// Remembered so AddSequenceItem never repeats the last pick; with a single button the loop
	/// below would never end, so at least two buttons are required.
	/// </summary>
	int previousIndex = -1;
	public void AddSequenceItem()
	{
		int rand = previousIndex;
		while (rand == previousIndex)
		{
			rand = Random.Range(0, buttons.Length);
		}

		previousIndex = rand;
		sequence.Add(rand);
	}

	List<int> sequence;

	public void PressButton(int i)
	{
		if (gameState == SimonSaysState.PreGame && i == 0)
		{
			SetState(SimonSaysState.Showing);

			sequence.Clear();
			sequenceIndex = -1;
			// Starting half a flash early and at index -1 adds a pause of one and a half flashes
			// before the first item lights.
			flashLengthTracked = -flashLength * 0.5f;
			sequence.Add(0);
			previousIndex = 0;
			AddSequenceItem();
		}

		// Only reached on a later call, since the block above switches to Showing, not Selecting.
		if(gameState == SimonSaysState.Selecting && buttonDeactiveTime[i] <= 0)
		{
			buttonDeactiveTime[i] = buttonDeactiveLength;

			if(i == sequence[sequenceIndex])
			{
				sequenceIndex++;

				if(sequenceIndex == sequence.Count)
				{
					// correctSets counts the rounds finished before this one, so completion comes
					// on round maxCorrectSets + 1: with 10, the tenth round fills the bar and the
					// eleventh, with 12 items, triggers DoComplete.
					if(correctSets == maxCorrectSets)
					{
						SetState(SimonSaysState.DoComplete);
						return;
					}

					correctSets++;

					barToScale.localScale = new Vector3((float)correctSets / maxCorrectSets, 1f, 1f);

					sequenceIndex = -1;
					flashLengthTracked = -flashLength * 0.5f;
					AddSequenceItem();
					SetState(SimonSaysState.Showing);
				}
			}
			else
			{
				AudioManager.Singleton.Play("ColourBlip_Lose");
				shakeAnimator.SetTrigger("Shake");
				SetState(SimonSaysState.PreGame);
			}
		}
	}

	public void SetAllButtonSprites(Sprite sprite)
	{
		for(int i = 0; i < buttons.Length; i++)
		{
			buttons[i].sprite = sprite;

			// offSprite doubles as the disabled marker, so any other sprite re-enables the
			// buttons.
			if(sprite == offSprite)
			{
				buttons[i].GetComponent<WorldUIButton>().disabled = true;
			}
			else
			{
				buttons[i].GetComponent<WorldUIButton>().disabled = false;
			}
		}
	}

	public void SetAllButtonColours(Color col)
	{
		for (int i = 0; i < buttons.Length; i++)
		{
			buttons[i].color = col;
		}
	}

	public void SetState(SimonSaysState state)
	{
		gameState = state;

		if(state == SimonSaysState.PreGame)
		{
			correctSets = 0;

			barToScale.localScale = new Vector3(0f, 1f, 1f);

			SetAllButtonColours(offColour);
			SetAllButtonSprites(offSprite);
			// Button 0 is the start button, so it stays enabled and coloured while the rest go
			// dark.
			buttons[0].GetComponent<WorldUIButton>().disabled = false;
			buttons[0].sprite = onSprite;
			buttons[0].color = buttonColours[0];
		}

		if (state == SimonSaysState.Showing)
		{
			SetAllButtonColours(offColour);
			SetAllButtonSprites(offSprite);
		}

		if (state == SimonSaysState.Selecting)
		{
			SetAllButtonSprites(onSprite);
			for (int i = 0; i < buttons.Length; i++)
			{
				buttons[i].color = buttonColours[i];
				buttonDeactiveTime[i] = 0;
			}
		}

		if (state == SimonSaysState.Complete)
		{
			correctSets = 0;

			barToScale.localScale = new Vector3(0f, 1f, 1f);

			SaveManager.keyCageBrokenComputer = true;
			SaveManager.SaveNow();
		}

		if (state == SimonSaysState.DoComplete)
		{
			SetAllButtonColours(offColour);
			SetAllButtonSprites(offSprite);

			cageAnimator.SetBool("Shaking", true);
		}

		if (state == SimonSaysState.Complete)
		{
			SetAllButtonColours(offColour);
			SetAllButtonSprites(offSprite);

			cageAnimator.SetBool("Broken", true);
			cageAnimator.SetBool("Shaking", false);
		}
	}

	public void Update()
	{
		if(gameState == SimonSaysState.Showing)
		{
			flashLengthTracked += Time.deltaTime;

			if(flashLengthTracked > flashLength)
			{
				flashLengthTracked = 0;

				// After the index passes the last item, one more dark flash period passes before
				// Selecting begins at index 0.
				if(sequenceIndex == sequence.Count)
				{
					sequenceIndex = 0;
					SetState(SimonSaysState.Selecting);
					return;
				}
				else
				{
					sequenceIndex++;
				}

				SetAllButtonColours(offColour);

				if (sequenceIndex != -1 && sequenceIndex < sequence.Count)
				{
					AudioManager.Singleton.Play("Computer_Blip" + buttonBeepSoundIndex[sequence[sequenceIndex]].ToString());

					buttons[sequence[sequenceIndex]].color = buttonColours[sequence[sequenceIndex]];
				}
			}
		}

		if(gameState == SimonSaysState.Selecting)
		{
			for(int i = 0; i < buttons.Length; i++)
			{
				if(buttonDeactiveTime[i] > 0)
				{
					buttonDeactiveTime[i] -= Time.deltaTime;
					buttons[i].sprite = offSprite;
				}
				else
				{
					buttons[i].sprite = onSprite;
				}
			}
		}

		if(gameState == SimonSaysState.DoComplete)
		{
			doCompleteTimer += Time.deltaTime;

			// doCompleteTimer is only reset in OnEnable.
			if(doCompleteTimer > cageShakeLength)
			{
				SetState(SimonSaysState.Complete);
			}
		}
	}
}
