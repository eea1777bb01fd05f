/*
 * Shows a popup announcing new blueprint pieces for one creepling rank. After the open tween
 * finishes, it reveals each new piece in turn, and it plays a fanfare tween when the rank's pieces
 * are complete. OpenMultiple groups blueprint gift rewards by creepling instance and rank into
 * static queue and dictionary state, and ShowNext chains the popups: each window's close button
 * opens the next one, and the last one calls the caller's end callback. OpenLevelPieces runs a
 * static reward list through the same path and then empties it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlueprintAddedWindow : MonoBehaviour
{
	public LocalizationText 	m_title = null;
	public LocalizationText 	m_CompleteTitle = null;
	public UILabel 				m_titleLabel = null;
	public UISprite				m_blueprintSprite = null;
	public UIButton				m_closeButton = null;
	public UIGrid				m_pieceGrid = null;

	public float				m_pieceRevealDelay = 0.5f;
	public float				m_timeBetweenPieces = 0.5f;

	List<GameObject> 			m_newPieces = new List<GameObject>();

	private bool				m_closing;
	private bool				m_isComplete;

	/// <summary>
	/// These are tween group ids passed to UIUtils to choose which tweens to replay. TG_PIECE
	/// selects tweens on each piece object rather than on the window.
	/// </summary>
	static readonly int			TG_OPEN = 0;
	static readonly int			TG_CLOSE = 1;
	static readonly int			TG_COMPLETE_FANFARE = 2;
	static readonly int			TG_PIECE = 30;

	private void Init(CreeplingDataInstance a_creepling, int a_rank, EventDelegate.Callback a_closeCallback, List<int> a_pieces)
	{
		// The rank counts as complete when the creepling's piece count for it equals the rank's
		// total. This picks the title and whether ShowPieces ends with the fanfare.
		bool rankComplete = a_creepling.GetBlueprintPieces(a_rank) == a_creepling.GetSharedRankData(a_rank).TotalBlueprintPieces;
		m_isComplete = rankComplete;

		L10N.MadlibBlock madlib = new L10N.MadlibBlock();
		madlib.AddArg<string>(Constants.TOKEN_NAME, a_creepling.LocalizedName);
		madlib.AddArg<string>(Constants.TOKEN_RANK, a_creepling.GetSharedRankData(a_rank).m_rankMedalText.Text);

		m_titleLabel.text = !rankComplete ? m_title.GetStringWithFormat(madlib) : m_CompleteTitle.GetStringWithFormat(madlib);

		if(a_closeCallback != null){
			EventDelegate.Add(m_closeButton.onClick, a_closeCallback);
		}
		NGUITexture.SetSprite(m_blueprintSprite, a_creepling.GetRankData(a_rank).m_blueprint);
		BlueprintWindow.FillBlueprintGrid(a_creepling, a_rank, m_pieceGrid);
		// Each new piece index is reactivated after the grid is built, because FillBlueprintGrid
		// hides covers for pieces already owned. GetChild assumes the grid's children are in piece
		// index order.
		foreach(int pieceIndex in a_pieces)
		{
			GameObject piece = m_pieceGrid.GetChild(pieceIndex).gameObject;
			piece.SetActive(true);
			m_newPieces.Add(piece);
		}

		// Piece reveals start only once the open tween group has finished.
		UIUtils.SetLastTweenCallback(gameObject, TG_OPEN, () => 
		{
			StartCoroutine("ShowPieces");
		});
		UIUtils.ReenableTweens(gameObject, TG_OPEN);
	}

	public void OnButton()
	{
		// Repeated presses are ignored. Stopping the coroutine keeps reveals and the fanfare from
		// starting during the close tween, and the window is destroyed when that tween ends.
		if(m_closing){
			return;
		}

		StopCoroutine("ShowPieces");
		m_closing = true;
		UIUtils.SetLastTweenCallback(gameObject, TG_CLOSE, () => 
		{
			Destroy(gameObject);
		});
		UIUtils.ReenableTweens(gameObject, TG_CLOSE);
	}

	IEnumerator ShowPieces()
	{
		float startTime = Time.realtimeSinceStartup;
		// The waits use real time, so they ignore Time.timeScale. With both delays at 0.5 and
		// three pieces, reveals start 0.5, 1.0 and 1.5 seconds after the open tween, and the
		// fanfare starts at 2.0.
		while(Time.realtimeSinceStartup < startTime + m_pieceRevealDelay){ yield return null; }

		foreach(GameObject piece in m_newPieces)
		{
			UIUtils.ReenableTweens(piece, TG_PIECE, false, true, true, true);

			startTime = Time.realtimeSinceStartup;
			while(Time.realtimeSinceStartup < startTime + m_timeBetweenPieces){ yield return null; }
		}

		if(m_isComplete)
		{
			UIUtils.ReenableTweens(gameObject, TG_COMPLETE_FANFARE, false, true, true, true);
		}
	}

	public static BlueprintAddedWindow Open(CreeplingDataInstance a_creepling, int a_rank, EventDelegate.Callback a_closeCallback, List<int> a_pieces)
	{
		GameObject newWindow = UIUtils.InstantiateFromString("UI/UI_BlueprintPieceAdded");
		UIUtils.AttachToUICamera(newWindow.transform);

		BlueprintAddedWindow blueprintWindow = newWindow.GetComponent<BlueprintAddedWindow>();
		blueprintWindow.Init(a_creepling, a_rank, a_closeCallback, a_pieces);

		return blueprintWindow;
	}
	
	/// <summary>
	/// This static state is shared across calls. The queue keeps windows in first-seen order, and
	/// the dictionary collects piece indices per creepling and rank.
	/// </summary>
	static Queue<Pair<CreeplingDataInstance, int>> m_blueprints = new Queue<Pair<CreeplingDataInstance, int>>();
	static Dictionary<Pair<CreeplingDataInstance, int>, List<int>> m_pieceDictionary = new Dictionary<Pair<CreeplingDataInstance, int>, List<int>>();
	public static List<GiftManager.GiftRewardData> m_levelPieces = new List<GiftManager.GiftRewardData>();

	public static void OpenMultiple(List<GiftManager.GiftRewardData> a_gifts, EventDelegate.Callback a_endCallback)
	{
		foreach(GiftManager.GiftRewardData reward in a_gifts)
		{
			if(reward.GiftType == GiftManager.GiftType.CommonBluePrint || reward.GiftType == GiftManager.GiftType.RareBluePrint)
			{
				// For blueprint rewards, First of CreeplingBlueprintIndex is the rank and Second
				// is the piece index. Only the first CreeplingData entry is used.
				CreeplingDataInstance creeplingId = reward.CreeplingData[0];
				int rank = reward.CreeplingBlueprintIndex.First;
				Pair<CreeplingDataInstance, int> rankPair = new Pair<CreeplingDataInstance, int>(creeplingId, rank);
				Pair<CreeplingDataInstance, int> pair = null;

				// A match needs the same creepling instance by reference and the same rank. Two
				// rewards for one rank therefore share one window listing both pieces.
				foreach(Pair<CreeplingDataInstance, int> rankCheck in m_blueprints)
				{
					if(System.Object.ReferenceEquals(rankCheck.First, rankPair.First) && rankCheck.Second == rankPair.Second)
					{
						pair = rankCheck;
						break;
					}
				}

				if(pair == null)
				{
					m_blueprints.Enqueue(rankPair);
					m_pieceDictionary.Add(rankPair, new List<int>());
					pair = rankPair;
				}

				List<int> pieces;
				// The lookup uses the same Pair object that was added as the key, whether it was
				// found in the queue or just created.
				if(m_pieceDictionary.TryGetValue(pair, out pieces))
				{
					pieces.Add(reward.CreeplingBlueprintIndex.Second);
				}
			}
		}

		// When no blueprint rewards were found, the end callback runs at once, if one was given.
		if(m_blueprints.Count > 0)
		{
			ShowNext(a_endCallback);
		}
		else if(a_endCallback != null)
		{
			a_endCallback();
		}
	}

	static void ShowNext(EventDelegate.Callback a_endCallback)
	{
		Pair<CreeplingDataInstance, int> blueprint = m_blueprints.Dequeue();
		List<int> pieces = m_pieceDictionary[blueprint];
		m_pieceDictionary.Remove(blueprint);

		// If more blueprints are queued, closing this window opens the next one; otherwise it
		// hands over the caller's end callback.
		EventDelegate.Callback closeCallback = m_blueprints.Count > 0 ? () => { ShowNext(a_endCallback); } : a_endCallback;
		Open(blueprint.First, blueprint.Second, closeCallback, pieces);
	}

	public static void OpenLevelPieces(EventDelegate.Callback a_endCallback)
	{
		// OpenMultiple copies the rewards into the queue before returning, so the list can be
		// cleared straight away.
		OpenMultiple(m_levelPieces, a_endCallback);
		m_levelPieces.Clear();
	}
}
