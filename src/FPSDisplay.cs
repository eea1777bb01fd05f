/*
 * Measures frame rate from unscaled frame time and shows it on optional labels pinned to the UI
 * camera's top-left anchor. Each frame's rate feeds an interval mean, a running mean of those
 * means, and high and low marks, and a new low also records monster and camera positions. Every
 * updateInterval seconds the rate labels refresh and the interval sums restart, while totals and
 * marks persist until ResetValues.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
	private float updateInterval = 0.5F;
	
	private float accum; // FPS accumulated over the interval
	private float frames; // Frames drawn over the interval
	private float timeleft; // Left time for current interval
	
	public UILabel m_currentFPSLabel;
	public UILabel m_highFPSLabel;
	public UILabel m_lowFPSLabel;
	public UILabel m_averageFPSLabel;
	public UILabel m_sceneLabel;
	
	private float m_currentFPS;
	private float m_averageFPS;
	private string m_scene;
	
	private float m_totalFPS;
	private int m_averageCount;
	private float m_highFPS = float.MinValue;
	private float m_lowFPS = float.MaxValue;
	
	private Vector3 m_lowMonsterPos;
	private Vector3 m_lowCameraPos;
	
	void Start()
	{
		// With no client or UI camera there is nowhere to attach, so the display removes itself.
		if(BaseClient.HasInstance == false || BaseClient.Instance.UICamera == null)
		{
			GameObject.Destroy(gameObject);
			return;
		}
		
		Camera uiCam = BaseClient.Instance.UICamera;
		Transform anchorTransform = uiCam.transform;
		UIAnchor[] anchors = uiCam.GetComponentsInChildren<UIAnchor>();
		foreach(UIAnchor anchor in anchors)
		{
			if(anchor.name == "Anchor_TopLeft")
			{
				anchorTransform = anchor.transform;
			}
		}

		// Assigning parent keeps world position, so local offset and scale are saved and reapplied
		// to keep the layout relative to the anchor; with several matching anchors the last one
		// wins.
		Vector3 localPos = transform.localPosition;
		Vector3 localScale = transform.localScale;
		transform.parent = anchorTransform;
		transform.localPosition = localPos;
		transform.localScale = localScale;

		timeleft = updateInterval;
		m_averageCount = 1;
		SetSceneLabel();
	}

	void Update()
	{
		timeleft -= Time.unscaledDeltaTime;
		// Example: frame times of 0.02 s and 0.025 s give rates 50 and 40, so after two frames
		// accum is 90, frames is 2 and the current rate is 45.
		accum += (1.0F / Time.unscaledDeltaTime);
		++frames;

		m_currentFPS = accum / frames;
		m_totalFPS += m_currentFPS;
		// The count starts at 1 and is post-incremented, so the divisor equals the number of
		// frames summed since the last reset.
		m_averageFPS = m_totalFPS / m_averageCount++;

		if(m_currentFPS > m_highFPS)
		{
			m_highFPS = m_currentFPS;
		}

		if(m_currentFPS < m_lowFPS)
		{
			m_lowFPS = m_currentFPS;
			SaveLowPositions();
		}
		
		// Interval ended - update GUI text and start new interval
		if(timeleft <= 0.0)
		{
			UpdateCurrentFPSLabel();
			UpdateAverageFPSLabel();
			UpdateHighFPSLabel();
			UpdateLowFPSLabel();

			timeleft = updateInterval;
			accum = 0f;
			frames = 0f;
		}
	}
	
	void OnDestroy()
	{
	}

	public void ResetValues()
	{
		// Only the long-run totals and extremes restart; the interval sums and its remaining time
		// keep going.
		m_totalFPS = 0f;
		m_averageCount = 1;
		m_averageFPS = 0f;
		m_highFPS = float.MinValue;
		m_lowFPS = float.MaxValue;
	}

	void UpdateCurrentFPSLabel()
	{
		if(m_currentFPSLabel != null)
		{
			m_currentFPSLabel.text = string.Format("CUR = {0}", m_currentFPS.ToString("f2"));
			m_currentFPSLabel.color = GetColorForFPS(m_currentFPS);
		}
	}
	void UpdateHighFPSLabel()
	{
		if(m_highFPSLabel != null)
		{
			m_highFPSLabel.text = string.Format("HIGH = {0}", m_highFPS.ToString("f2"));
		}
	}
	void UpdateLowFPSLabel()
	{
		if(m_lowFPSLabel != null)
		{
			m_lowFPSLabel.text = string.Format("LOW = {0}", m_lowFPS.ToString("f2"));
			m_lowFPSLabel.color = GetColorForFPS(m_lowFPS);
		}
	}
	void UpdateAverageFPSLabel()
	{
		if(m_averageFPSLabel != null)
		{
			m_averageFPSLabel.text = string.Format("AVG = {0}", m_averageFPS.ToString("f2"));
			m_averageFPSLabel.color = GetColorForFPS(m_averageFPS);
		}
	}
	Color GetColorForFPS(float a_fps)
	{
		Color color = Color.white;
		
		// Bands: 30 and up is green, 15 to under 30 yellow, lower red, so 29.9 shows yellow.
		if(a_fps >= 30)
		{
			color = Color.green;
		}
		else if(a_fps >= 15)
		{
			color = Color.yellow;
		}
		else
		{
			color = Color.red;
		}
		
		return color;
	}
	
	void SetSceneLabel()
	{
		m_scene = BaseClient.Instance != null ? BaseClient.Instance.LoadedLevelName : Application.loadedLevelName;
		if(string.IsNullOrEmpty(m_scene))
		{
			m_scene = "NOT FOUND";
		}
		if(m_sceneLabel)
		{
			m_sceneLabel.text = ("Scene = " + m_scene);
		}
	}

	void SaveLowPositions()
	{
		if(MonsterClient.Instance != null && MonsterClient.Instance.CurrentMonster != null)
			m_lowMonsterPos = MonsterClient.Instance.CurrentMonster.transform.position;
		if(MonsterClient.Instance != null && MonsterClient.Instance.FollowGameCamera != null)
			m_lowCameraPos = MonsterClient.Instance.FollowGameCamera.m_targetPosition;
	}

	public override string ToString()
	{
		return string.Format("[FPS] Scene[{0}] Average[{1}] Low[{2} - MonPos - {3} CamPos - {4}] High[{5}]", m_scene, m_averageFPS.ToString("f0"), m_lowFPS.ToString("f0"), m_lowMonsterPos, m_lowCameraPos, m_highFPS.ToString("f0"));
	}
}
