/*
 * Counts a displayed score up toward the scoring controller's total, one step per frame, and
 * writes its digits into seven labels. Start fetches the controller once from the client
 * singleton, and Update does nothing until it is found. Update raises the shown value, then calls
 * SetScoreLabels, which fills the labels starting with the least significant digit.
 */
using UnityEngine;
using System;

public class TotalScoreWindow : MonoBehaviour
{
	public UILabel m_digit1;
	public UILabel m_digit2;
	public UILabel m_digit3;
	public UILabel m_digit4;
	public UILabel m_digit5;
	public UILabel m_digit6;
	public UILabel m_digit7;
	private ScoringController m_scoringController;
	private int m_currentScore;
	private int m_incrementAmount;

	// Use this for initialization
	void Start ()
	{
		if (MonsterClient.Instance != null)
		{
			m_scoringController = MonsterClient.Instance.ScoringController;
		}

		if (m_scoringController == null)
		{
			return;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_scoringController == null)
		{
			return;
		}

		if (m_currentScore < m_scoringController.ScoreTotal)
		{
			int difference = m_scoringController.ScoreTotal - m_currentScore;

			int newAmount = 1;

			// The step is 1, plus 1000, 100 and 10 for each threshold the gap reaches; a gap of
			// 15000 gives 1111 and a gap of 500 gives 11.
			if ((difference / 10000) > 0)
			{
				newAmount += 1000;
			}

			if ((difference / 1000) > 0)
			{
				newAmount += 100;
			}

			if ((difference / 100) > 0)
			{
				newAmount += 10;
			}

			// The step never shrinks during a count-up, so it stays large as the gap closes; it
			// resets to zero once caught up.
			if (newAmount > m_incrementAmount)
			{
				m_incrementAmount = newAmount;
			}

			m_currentScore += m_incrementAmount;
			// Clamping keeps the large step from overshooting the total.
			if (m_currentScore > m_scoringController.ScoreTotal)
			{
				m_currentScore = m_scoringController.ScoreTotal;
			}

			SetScoreLabels();
		}
		else
		{
			m_incrementAmount = 0;
		}
	}

	private void SetScoreLabels()
	{
		if (m_currentScore == 0)
		{
			return;
		}

		var charStringArray = m_currentScore.ToString().ToCharArray();

		// Reverse the array so we send the most significant number in last
		Array.Reverse(charStringArray);
		UILabel label = m_digit1;
		foreach (char character in charStringArray)
		{
			label.text = character.ToString();
			label.color = Color.white;

			if (label == m_digit1)
			{
				label = m_digit2;
			}
			else if (label == m_digit2)
			{
				label = m_digit3;
			}
			else if (label == m_digit3)
			{
				label = m_digit4;
			}
			else if (label == m_digit4)
			{
				label = m_digit5;
			}
			else if (label == m_digit5)
			{
				label = m_digit6;
			}
			else if (label == m_digit6)
			{
				label = m_digit7;
			}
		}
	}
}
