using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Linq;

/// <summary>
/// Win/fail screen score comparison. Shows the local user and user's friends, and how they rank against each other.
/// </summary>
public class ScoreComparison : MonoBehaviour 
{


	public List<GameObject> m_entryRoots = new List<GameObject>();
	public UILabel m_headerLabel;
	public UILabel m_loadFailedLabel;
	public LocalizationText m_headerText;
	public LocalizationText m_loadFailedText;
	public GameObject m_loadingIcon;
	private SectorDataInstance	m_sector;
	private int					m_currentScore;
	private bool				m_shouldAnimate;
	private bool				m_dataLoaded;
	private KIWrapSocial        m_socialData;

	private Dictionary<string, IScore>				m_scoreDictionary;
	
	private const int MAX_NAME_LENGTH = 15;
	/// <summary>
	/// The top five scores fill m_entryRoots[0..4]; index 5 holds the local player's own row when
	/// they fall lower, so the list needs at least six roots.
	/// </summary>
	private static readonly int				TOP_ENTRY_COUNT = 5;
	public static readonly int				TG_OPEN = 60;
	
	private void Init(SectorDataInstance a_sector, bool a_animate, int? a_currentScore = null)
	{
		m_sector = a_sector;
		m_shouldAnimate = a_animate;
		// A missing current score counts as zero and only wins through the Math.Max comparisons.
		m_currentScore = a_currentScore ?? 0;
		m_socialData = Social.Active as KIWrapSocial;

		if (m_headerLabel)
		{
			m_headerLabel.text = m_headerText.Text;
		}

		m_dataLoaded = false;

		// Samples the open tweens at their start when animating, or at their end to show the final
		// layout right away.
		UIUtils.SampleTweens(this.gameObject, TG_OPEN, a_animate ? 0.0f : 1.0f, false, false);

		if (a_sector != null)
		{
			Reachability.Check((ReachabilityStatus a_status) =>
			{
				// Scores load only on a full Wi-Fi or mobile connection; otherwise the failure
				// text shows.
				if (a_status == ReachabilityStatus.WiFi_Full || a_status == ReachabilityStatus.Mobile_Full)
				{
					if (m_loadingIcon)
					{
						m_loadingIcon.SetActive(true);
					}

					m_socialData.LoadScores(a_sector.SectorDataTemp.name, (IScore[] scores) =>
					{
						// Calls back through the static method so a window that was closed, pooled
						// or reused in the meantime is checked first.
						OnScoresLoaded(scores, this, a_sector);
					});
				}
				else
				{
					m_loadFailedLabel.gameObject.SetActive(true);
					m_loadFailedLabel.text = m_loadFailedText.Text;
				}
			});
		}
	}

	private static void OnScoresLoaded(IScore[] a_scores, ScoreComparison a_window, SectorDataInstance a_sector)
	{
		// If the window got closed and somehow still called this, do nothing.
		// If the window is closed, or if it's open for a different sector, or if the data's been loaded already: do nothing.
		if (a_window == null || !a_window.gameObject.activeInHierarchy || a_sector != a_window.m_sector || a_window.m_dataLoaded)
		{
			return;
		}

		a_window.m_scoreDictionary = ProcessScores(a_scores);

		a_window.OnLoadingComplete();
	}

	private void OnLoadingComplete()
	{
		List<PlayerInfo> friends = GetFriendInfo (m_sector);
		PlayerInfo localPlayerInfo;
		// The local player is ranked only once the sector is completed.
		bool sectorComplete = m_sector != null && m_sector.State == SectorState.Completed;
		if (sectorComplete)
		{
			localPlayerInfo = GetPlayerInfo (m_currentScore);
			friends.Add(localPlayerInfo);
		}

		// Sort by scores.
		friends = friends.OrderByDescending(p => p.score).ToList();

		int place = 0;
		// Starting below any real score makes the first entry place 1; equal scores share a place,
		// so 500, 500, 400 ranks 1, 1, 2.
		long lastScore = -1;

		for (int i = 0; i < friends.Count; i++)
		{
			PlayerInfo info = friends[i];

			// Update place if needed. If two players have the same score, they'll get the same rank.
			if (info.score != lastScore)
			{
				place++;
			}

			// If we've run out of room in the top list, and this is the user, give them their own entry.
			if (i >= TOP_ENTRY_COUNT)
			{
				if (info.isLocalPlayer)
				{
					// Only the local player gets a row past the top five; other lower friends are
					// left out.
					AddEntry(place, m_entryRoots[TOP_ENTRY_COUNT], info);
					FriendIconHolder ficoncomp = m_entryRoots[TOP_ENTRY_COUNT].GetComponentInChildren<FriendIconHolder>();
					ficoncomp.LoadIcon(info.playerData);
				}
			}
			// Else add the user to the entry list.
			else
			{
				AddEntry(place, m_entryRoots[i], info);
				FriendIconHolder ficoncomp = m_entryRoots[i].GetComponentInChildren<FriendIconHolder>();
				ficoncomp.LoadIcon(info.playerData);
			}

			lastScore = info.score;
		}

		// If the special divider doesn't have a child that's different from the local user, hide it.
		UIUtils.SetGameObjectActive(this.gameObject, "sprite_divider", (m_entryRoots[TOP_ENTRY_COUNT].transform.childCount > 0));

		if (m_loadingIcon)
		{
			m_loadingIcon.SetActive(false);
		}
			
		m_dataLoaded = true;
		if (m_shouldAnimate)
		{
			// Play tween from file. TG_OPEN defined in ScoreComparison.cs, 60
			UIUtils.ReenableTweens (this.gameObject, TG_OPEN, false, true, true, false);
		}
	}

	public void Close()
	{
		// Need to return all child objects to the pool since the labels are pooled.
		PoolManager pm = MonsterClient.Instance.PoolManager;
		foreach(GameObject entry in m_entryRoots)
		{
			Transform t = entry.transform;
			if(t.childCount > 0)
			{
				// Each root gets at most one child from AddEntry, so only child 0 is returned.
				pm.ReturnObject(t.GetChild(0).gameObject);
			}
		}

		UIUtils.SetGameObjectActive(this.gameObject, "sprite_divider", false);
		m_loadFailedLabel.gameObject.SetActive(false);
		m_loadingIcon.SetActive(false);

		// The window goes back to the pool rather than being destroyed, which is why
		// OnScoresLoaded checks for reuse.
		pm.ReturnObject(this.gameObject);
	}

	// Returns a list of PlayerInfos with info for friends including their score, or zero if they don't have one.
	private List<PlayerInfo> GetFriendInfo(SectorDataInstance a_sector)
	{
		List<PlayerInfo> friends = new List<PlayerInfo>();
		if (m_socialData.localUser == null || m_socialData.localUser.friends == null)
		{
			return friends;
		}

		foreach (IUserProfile friend in m_socialData.localUser.friends)
		{
			// Look for the friend's score in the dictionary generated in OnScoresLoaded/ProcessScores:
			// If they don't have a score, we don't want them in the list.
			long score = GetScoreForPlayer(friend.id, m_scoreDictionary);
			// Friends with no score, or a score of zero, are left out of the list.
			if (score == 0)
			{
				continue;
			}

			PlayerInfo playerInfo = new PlayerInfo ();
			playerInfo.score = score;
			playerInfo.playerData = friend;

			friends.Add(playerInfo);
		}

		return friends;
	}

	// Takes the array of received scores and puts it into a dictionary of playerID->score.
	public static Dictionary<string, IScore> ProcessScores (IScore[] a_scores)
	{
		Dictionary<string, IScore> scoreDict = new Dictionary<string, IScore>();
		foreach(IScore score in a_scores)
		{
			IScore current = null;
			scoreDict.TryGetValue(score.userID, out current);

			// Keeps only the highest score for each user ID when the list has repeats.
			if (current == null || current.value < score.value)
			{
				scoreDict [score.userID] = score;
			}
		}

		return scoreDict;
	}

	// Gets the score for the player with ID a_playerID from the given dictionary.
	public static long GetScoreForPlayer (string a_playerID, Dictionary<string, IScore> a_scoreDictionary, int? a_localScore = null)
	{
		// If this function gets called before the dictionary is initialized, just return 0.
		if (a_scoreDictionary == null)
		{
			return 0;
		}

		IScore savedScore = null;
		a_scoreDictionary.TryGetValue (a_playerID, out savedScore);
		// Returns the larger of the given local score and the saved score, treating a missing
		// value as zero.
		return Math.Max (a_localScore ?? 0, savedScore == null ? 0 : savedScore.value);
	}

	private PlayerInfo GetPlayerInfo(int? a_currentScore = null)
	{
		ILocalUser playerData = m_socialData.localUser;
		PlayerInfo playerInfo = new PlayerInfo();

		// Takes the best of the stored high score, the loaded score and this run's score, so the
		// rank never shows less than the player's best.
		playerInfo.score = Math.Max(m_sector.HighScore, GetScoreForPlayer(playerData.id, m_scoreDictionary, a_currentScore));
		playerInfo.playerData = playerData;
		playerInfo.isLocalPlayer = true;

		return playerInfo;
	}

	// Given a gameobject a_parent, adds an entry to it with name a_place to show the friend at position a_place, with
	// name info from a_friend.
	private void AddEntry(int a_place, GameObject a_parent, PlayerInfo a_player)
	{
		GameObject newEntry = UIUtils.InstantiateFromString ("UI/UI_SocialCompare_FriendScore");
		UIUtils.SetParentKeepLocalTransform (newEntry.transform, a_parent.transform);
		UIUtils.SetLabelText (a_parent, "label_place", a_place.ToString());
		UIUtils.SetLabelText (a_parent, "label_name",
		                      a_player.playerData.userName.Length > MAX_NAME_LENGTH ? a_player.playerData.userName.Substring(0,MAX_NAME_LENGTH) : a_player.playerData.userName);
		UIUtils.SetLabelText (a_parent, "label_score", a_player.score.ToString());

		UIUtils.SetGameObjectActive(a_parent, "sprite_pointer", a_player.isLocalPlayer);
		UIUtils.SetGameObjectActive(a_parent, "sprite_overlay", a_player.isLocalPlayer);
	}

	public static ScoreComparison Open(SectorDataInstance a_sector, bool a_animate = false, int? a_currentScore = null)
	{
		GameObject io = UIUtils.InstantiateFromString("UI/UI_SocialCompare");

		UIUtils.AttachToUICamera(io.transform);

		ScoreComparison comp = io.GetComponent<ScoreComparison>();
		comp.Init(a_sector, a_animate, a_currentScore);
		return comp;
	}

	public static bool ShouldShowScoreWindow()
	{
		// The window needs a Facebook login and an active social platform; Init casts
		// Social.Active to KIWrapSocial.
		return FB.IsLoggedIn && Social.Active != null;
	}

	// Helper class to temporarily store a hi-score mapped to profile information.
	private class PlayerInfo
	{
		public long score;
		public IUserProfile playerData;
		public bool isLocalPlayer;
	}
}
