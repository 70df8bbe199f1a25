/*
 * Animates one chanting figure inside an App_LittlePerson. On enable it picks standing or walking
 * and starts its animation at a random point. While walking, it moves back and forth along local X
 * between random targets from the app, at the app's speed.
 */
using UnityEngine;

public class LittlePerson : MonoBehaviour
{

    public enum LittlePersonState
    {

        Chanting,
        Chanting_Move

    }

    Animator anim = null;
    App_LittlePerson app = null;

    LittlePersonState state = LittlePersonState.Chanting;

    float targetX;

    public void OnEnable()
    {

        app = GetComponentInParent<App_LittlePerson>();
        anim = GetComponentInChildren<Animator>();
        state = LittlePersonState.Chanting;

        // More likely to chant in place than to move.
        if(Random.Range(0, 100) > 70)
        {
            
            // Range(0, 100) yields 0 to 99, so values 71 to 99 choose walking, which is 29 chances
            // in 100.
            state = LittlePersonState.Chanting_Move;

        }

        ChangeState(state);

        targetX = app.GetRandomXPosition();

    }

    public void ChangeState(LittlePersonState _state)
    {

        if(_state == LittlePersonState.Chanting)
        {

            // A random normalized start time keeps several figures out of step.
            anim.Play("LittleManChantIdle", 0, Random.Range(0.0f, 1.0f));

        }
        else if (_state == LittlePersonState.Chanting_Move)
        {

            anim.Play("LittleManChant", 0, Random.Range(0.0f, 1.0f));

        }

        state = _state;

    }

    public void Update()
    {

        switch(state)
        {

            case LittlePersonState.Chanting:

                State_Chanting();

                break;

            case LittlePersonState.Chanting_Move:

                State_ChantingMove();

                break;

        }

    }

    // State functions.

    public void State_Chanting()
    {



    }

    public void State_ChantingMove()
    {

        // Within one unit of the target, a new target is drawn so the figure keeps wandering.
        if(Mathf.Abs(transform.localPosition.x - targetX) < 1)
        {

            targetX = app.GetRandomXPosition();

        }

        transform.localPosition = Vector2.MoveTowards(transform.localPosition, new Vector2(targetX, transform.localPosition.y), app.littlePersonMoveSpeed * Time.deltaTime);

    }

}
