/*
 * Drives a wall that advances along its forward axis once the game has started, killing whatever
 * enters its trigger. Update registers for the all-monsters-dead and revive-purchased events
 * lazily, once the client and game manager exist, and records this object as the game manager's
 * death wall. A purchased revive pauses movement for m_reviveDelay seconds. OnEnable places the
 * two blaster nodes and wires the line renderers, which Update keeps stretched between them.
 */
using UnityEngine;
using Platform.Logging;

public class DeathWallBehavior : BehaviorInstance
{
	public float m_speed;
	public float m_maxSpeed;
	public float m_accelerationTime;
	public float m_width;
	public float m_reviveDelay;
	public float m_respawnBuffer = 20f;

	private Transform m_leftTrans;
	private Transform m_rightTrans;
	private LineRenderer[] m_lineRenderers;
	private bool m_registered = false;
	private float m_startTime = 0f;
	private float m_delay = 0f;
	
	public Transform MyTransform
	{
		get;
		private set;
	}

	public bool Moving
	{
		get;
		set;
	}

	void Update()
	{
		if (MonsterClient.Instance == null || MonsterClient.Instance.GameManager == null)
		{
			return;
		}

		if (!m_registered)
		{
			MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_MONSTERS_DEAD, OnAllMonstersDead);
			MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_REVIVE_PURCHASED, OnRevivePurchased);

			MonsterClient.Instance.GameManager.DeathWall = gameObject;
			m_registered = true;
		}

		// This is the revive pause: it counts down each frame and skips all movement until it
		// reaches zero.
		if (m_delay > 0f)
		{
			m_delay -= Time.deltaTime;
			return;
		}

		if (Moving && MonsterClient.Instance.GameManager.IsGameStarted() && !MonsterClient.Instance.GameManager.IsGameEnded())
		{
			// Zero marks an unstarted clock, so the acceleration ramp begins on the first moving
			// frame.
			if (m_startTime == 0f)
			{
				m_startTime = Time.time;
			}

			float speed = m_speed;
			if (m_accelerationTime > 0f)
			{
				// Lerp clamps its factor to 0..1, so speed rises linearly to m_maxSpeed and then
				// holds. With m_speed 5, m_maxSpeed 15 and m_accelerationTime 10, the wall moves
				// at 10 after five seconds.
				speed = Mathf.Lerp(m_speed, m_maxSpeed, (Time.time - m_startTime) / m_accelerationTime);
			}

			MyTransform.Translate(speed * MyTransform.forward * Time.deltaTime, Space.World);

			if (m_leftTrans != null && m_rightTrans != null && m_lineRenderers != null)
			{
				foreach (LineRenderer lineRender in m_lineRenderers)
				{
					lineRender.SetPosition(0, m_leftTrans.position);
					lineRender.SetPosition(1, m_rightTrans.position);	
				}
			}
		}
	}

	void OnDestroy()
	{
		if (MonsterClient.Instance && MonsterClient.Instance.ClientEventManager)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_MONSTERS_DEAD, OnAllMonstersDead);
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_REVIVE_PURCHASED, OnRevivePurchased);
		}
	}

	void OnDisable()
	{	
	}

	void OnEnable()
	{
		Moving = true;

		MyTransform = gameObject.transform;

		Transform[] nodes = new Transform[2];

		Transform leftNode = MyTransform.Find("fx_cb_deathwall_blaster_left");
		// The blaster nodes sit symmetrically about the wall centre, so m_width 10 puts them at x
		// -5 and +5.
		leftNode.localPosition = new Vector3(-m_width / 2f, 0, 0);

		Transform rightNode = MyTransform.Find("fx_cb_deathwall_blaster_right");
		rightNode.localPosition = new Vector3(m_width / 2f, 0, 0);

		int nodeCount = 0;
		for (int i = 0; i < MyTransform.childCount; i++)
		{
			Transform child = MyTransform.GetChild(i);
			Transform node = child.Find("deathwall_blaster_FX_Node");
			if (node != null)
			{
				nodes[nodeCount] = node;
				nodeCount++;
			}
		}

		m_lineRenderers = gameObject.GetComponentsInChildren<LineRenderer>();
		foreach (LineRenderer lineRender in m_lineRenderers)
		{
			lineRender.useWorldSpace = true;
			lineRender.SetVertexCount(2);

			// Each renderer gets vertex 0 at the first node found and vertex 1 at the second, and
			// those same two transforms become m_leftTrans and m_rightTrans for Update.
			for (int i = 0; i < nodes.Length; i++)
			{
				if (i == 0)
				{
					m_leftTrans = nodes[i];
				}
				else if (i == 1)
				{
					m_rightTrans = nodes[i];
				}

				lineRender.SetPosition(i, nodes[i].position);
			}
		}
	}

	void OnTriggerEnter(Collider a_other)
	{
		if (a_other == null || a_other.gameObject == null)
		{
			return;
		}

		// Reaching a goal point stops the wall; only OnEnable sets Moving true again.
		if (a_other.transform.parent != null && a_other.transform.parent.gameObject.name == "Goalpoint")
		{
			Moving = false;
			m_respawnBuffer = 0f;
		}
		
		if (a_other.gameObject.CompareTag(Constants.TAG_MONSTER))
		{
			SpecificSoundGroup soundGroup = MonsterClient.Instance.ClientConstants.m_DeathWallKillSound;
			AudioManager.Instance().Play(soundGroup.m_soundGroup, soundGroup.m_soundBank, 1f, null);
		}

		// Every collider that enters reaches this kill call, not only monsters; the monster tag
		// only adds the kill sound.
		MonsterClientUtility.KillObject(gameObject, a_other.gameObject, false, false);
	}

	public void OnAllMonstersDead(EventParticipant a_participant, Events a_event)
	{
		DorneNo.MuteGroup("DeathWall_LP");
	}

	public void OnRevivePurchased(EventParticipant a_participant, Events a_event)
	{
		DorneNo.UnmuteGroup("DeathWall_LP");

		m_delay = m_reviveDelay;
	}
}
