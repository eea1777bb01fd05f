/*
 * Steps this wall 10 units along its local x axis each time a countdown runs out, starting once
 * fTimeToStart has elapsed. ResetCountdown picks a shorter interval when the current monster is
 * far ahead, and the kill check fires once.
 */
using UnityEngine;

public class testScript_DeathWall : MonoBehaviour {

	public float fTimeToStart;
	public float fTimer;
	public float fDeathWallDistance;

	float fCountdown;
	bool bCanBeginDeathWall;
	bool bWallCanKill;


	void Start () 
	{
		fCountdown = fTimer;
		bWallCanKill = true;
	}

	void ResetCountdown()
	{
		// When the monster is far ahead, the wait shrinks to a fifth: with fTimer 5, distance 20
		// and the monster 30 ahead, the wait is 1 second; otherwise it is the full fTimer.
		if (MonsterClient.Instance.CurrentMonster.transform.position.x - transform.position.x > fDeathWallDistance)
		{
			fCountdown = fTimer * .2f;
		}

		if (MonsterClient.Instance.CurrentMonster.transform.position.x - transform.position.x <= fDeathWallDistance)
		{
			fCountdown = fTimer;
		}
	}

	void KillPlayer()
	{
		fCountdown = 7;

		print ("MONSTER IS DEAD");
	}
	// Update is called once per frame
	void Update () 
	{
		if (fTimeToStart > 0.0f)
			fTimeToStart -= Time.deltaTime;

		if (fTimeToStart <= 0.0f)
		{
			bCanBeginDeathWall = true;
		}
			
		if (bCanBeginDeathWall)
		fCountdown -= Time.deltaTime;

		if (fCountdown <= 0)
		{
			ResetCountdown();
			transform.Translate(new Vector3(10,0,0));
		}

		// This check kills the monster once when it comes within 5 units, then clears bWallCanKill.
		if (MonsterClient.Instance.CurrentMonster.transform.position.x - transform.position.x < 5.0f
		    && bWallCanKill)
		{
			bWallCanKill = false;
			KillPlayer();	
		}
	}
}
