/*
 * Shows a creepling's blueprint one rank at a time, with next and previous buttons that step
 * between rank 1 and m_maxRankToShow, which Open sets to 3. Each ShowBlueprint call sets the rank
 * label and sprite, then rebuilds the grid of cover pieces. The static EmptyBlueprintGrid and
 * FillBlueprintGrid build that grid, and BlueprintAddedWindow uses FillBlueprintGrid as well.
 */
using UnityEngine;

internal class BlueprintWindow : MonoBehaviour
{
	public UILabel m_nameLabel = null;
	public UILabel m_rankLabel = null;
	public UISprite m_blueprint = null;
	
	public UIButton m_next = null;
	public UIButton m_previous = null;
	public UIButton m_back = null;
	
	public UIGrid m_grid = null;

	private CreeplingDataInstance m_creepling = null;
	/// <summary>
	/// Both stay -1 until Open sets the maximum and calls ShowBlueprint.
	/// </summary>
	private int m_currentRankShown = -1;
	private int m_maxRankToShow = -1;

	static readonly int open_tween_group = 1;
	static readonly int close_tween_group = 2;

	public void OnCloseButton()
	{
		UIUtils.SetLastTweenCallback(gameObject, close_tween_group, () =>
		{
			Destroy(gameObject);
		});
		UIUtils.ReenableTweens(gameObject, close_tween_group);
	}

	public void OnNext()
	{
		ShowBlueprint(m_currentRankShown + 1);
	}

	public void OnPrevious()
	{
		ShowBlueprint(m_currentRankShown - 1);
	}

	private void ShowBlueprint(int rank)
	{
		CreeplingRankData rankData = m_creepling.GetRankData(rank);

		m_rankLabel.text = m_creepling.GetRankMedalString(rank);

		NGUITexture.SetSprite(m_blueprint, rankData.m_blueprint);

		// ShowBlueprint does not clamp the rank; the buttons keep it in range. For example, on
		// rank 3 with a maximum of 3, only previous shows, and on rank 1 only next shows.
		m_next.gameObject.SetActive(rank < m_maxRankToShow);
		m_previous.gameObject.SetActive(rank > 1);

		EmptyBlueprintGrid(m_grid);

		// Covers are built only for ranks above the creepling's current rank, so ranks already
		// reached show the bare blueprint.
		if(rank > m_creepling.CurrentRank)
		{
			FillBlueprintGrid(m_creepling, rank, m_grid);
		}
		
		m_currentRankShown = rank;
	}

	public static BlueprintWindow Open(CreeplingDataInstance creepling, int rankToShow, EventDelegate.Callback backCallback = null)
	{
		GameObject window = UIUtils.InstantiateFromString("UI/Cave/UI_Blueprint");
		UIUtils.AttachToUICamera(window.transform);
		
		BlueprintWindow blueprint = window.GetComponent<BlueprintWindow>();
		
		blueprint.m_creepling = creepling;
		blueprint.m_nameLabel.text = creepling.LocalizedName;
		// The callback is added even when backCallback is null.
		blueprint.m_back.onClick.Add(new EventDelegate(backCallback));
		blueprint.m_maxRankToShow = 3;

		blueprint.ShowBlueprint(rankToShow);

		UIUtils.ReenableTweens(blueprint.gameObject, open_tween_group);

		return blueprint;
	}

	public static void EmptyBlueprintGrid(UIGrid pieceGrid)
	{
		if(pieceGrid == null)
		{
			Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "EmptyBlueprintGrid - UIGrid pieceGrid is null");
			return;
		}

		var children = pieceGrid.GetChildList();
		foreach(var child in children)
		{
			// DestroyImmediate removes the children at once, so a following FillBlueprintGrid and
			// Reposition do not count the old covers.
			DestroyImmediate(child.gameObject);
		}
	}

	public static void FillBlueprintGrid(CreeplingDataInstance creepling, int rank, UIGrid pieceGrid)
	{
		if(creepling == null)
		{
			Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "FillBlueprintGrid - CreeplingDataInstance is null");
			return;
		}

		if(pieceGrid == null)
		{
			Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "FillBlueprintGrid - UIGrid pieceGrid is null");
			return;
		}

		CreeplingRankData rankData = creepling.GetRankData(rank);
		SharedCreeplingRankData sharedRankData = creepling.GetSharedRankData(rank);

		if(rankData == null)
		{
			Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "FillBlueprintGrid - Unable to get CreeplingRankData for creepling - " + creepling.DebugName + " for rank - " + rank);
			return;
		}

		if(sharedRankData == null)
		{
			Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "FillBlueprintGrid - Unable to get SharedCreeplingRankData for creepling - " + creepling.DebugName + " for rank - " + rank);
			return;
		}

		for(int row = 0; row < sharedRankData.m_blueprintPiecesTall; ++row)
		{
			for(int column = 0; column < sharedRankData.m_blueprintPiecesWide; ++column)
			{
				// Indices run row by row. With 4 pieces wide, row 1, column 2 gives index 6.
				int index = row * sharedRankData.m_blueprintPiecesWide + column;
				bool isRare = rankData.m_rareBlueprintPieceIndices.Contains(index);
				string cover = isRare ? "UI/Cave/UI_Blueprint_Cover_Rare" : "UI/Cave/UI_Blueprint_Cover";

				GameObject newCover = UIUtils.InstantiateFromString(cover);

				if(newCover == null)
				{
					Platform.Logging.Logger.LogError(typeof(BlueprintWindow).Name, "FillBlueprintGrid - Unable to create GameObject from prefab name - " + cover);
					return;
				}

				// The zero-padded prefix turns index 6 into "006" in front of the prefab name.
				newCover.name = index.ToString("D3") + newCover.name;
				// For the next rank, covers stay shown only for pieces not yet collected; for
				// later ranks every cover shows. With current rank 1, rank 2 hides owned pieces
				// and rank 3 is fully covered.
				if(rank == creepling.CurrentRank + 1)
				{
					newCover.SetActive(!creepling.BlueprintPieces.Contains(index));
				}
				else
				{
					newCover.SetActive(rank > creepling.CurrentRank + 1);
				}
				
				UIUtils.SetParentKeepLocalTransform(newCover.transform, pieceGrid.transform);
			}
		}

		pieceGrid.Reposition();
	}
}
