/*
 * Component on a dropped resource. After OnPositionChange it slides toward a random nearby point.
 * When it is disabled after at least one Update, a basic-type resource adds its count to the
 * scoring controller's gathered total. OnDisable then resets the motion state, so the object
 * starts still when it is enabled again.
 */
using UnityEngine;

public class ResourceConsumer : MonoBehaviour 
{
	[SerializeField]
	public PlayerDataManager.ResourceType m_resourceType = PlayerDataManager.ResourceType.RESOURCE_BASIC;
	[SerializeField]
	public int m_resourceCount = 0;
	#region tossing code

	private Vector3 m_newEndLocation = Vector3.zero;
	private Vector3 m_originalPosition = Vector3.zero;
	private float m_startTime;
	private bool m_active = false;

	[SerializeField]
	public float m_maxDropDistance = 5;

	private void Start ()
	{

	}
	
	private void OnEnable ()
	{
		Start();
	}

	private void Update ()
	{
		m_active = true;

		// Vector3.zero marks that no toss is pending, so movement runs only after OnPositionChange
		// has set an end point.
		if(m_newEndLocation != Vector3.zero)
		{
			float currentTime = Time.time - m_startTime;
			// Lerp clamps its factor to 0..1, so the slide takes one second and then holds the end
			// point. For example, 0.5 s after the toss the object is halfway.
			transform.position = Vector3.Lerp(m_originalPosition, m_newEndLocation, currentTime); 
		}
	}

	private void OnDisable()
	{
		// m_active is set only in Update, so an object disabled before its first frame credits
		// nothing.
		if(m_active && MonsterClient.Instance)
		{
			if( m_resourceType == PlayerDataManager.ResourceType.RESOURCE_BASIC )
			{
				if( MonsterClient.Instance.ScoringController != null )
					MonsterClient.Instance.ScoringController.AddGatheredAtomium(m_resourceCount);
			}
		}
		
		m_active = false;
		m_newEndLocation = Vector3.zero;
		m_originalPosition = Vector3.zero;
		m_startTime = 0f;
	}

	public void OnPositionChange()
	{
		m_originalPosition = this.transform.position;

		Transform t = transform;
		t.Rotate( Vector3.up * Random.Range(0f,360f) );
		// The transform itself is turned by a random yaw, then moved a random float distance from
		// 0 to m_maxDropDistance along its new forward axis.
		m_newEndLocation = m_originalPosition + t.forward * Random.Range(0,m_maxDropDistance);
		m_startTime = Time.time;
	}
	#endregion
}
