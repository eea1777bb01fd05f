/*
 * Picks one localized hint for the player by checking their current monster lineup and sector
 * against the sector's recommendation data. GetPlayerAssessment sets a problem flag for each
 * failed check and pairs each flagged category's text list with a configured weight. It also adds
 * an always-available list, picks one list by weighted random, then one text from it. That text is
 * formatted with a random recommended monster's name. The static fields are filled during
 * GetPlayerAssessment, so GetRandomRecommendedMonsterName reads the recommendations from the last
 * assessment.
 */
using UnityEngine;
using System.Collections.Generic;
using L10N;


public static class PlayerAssessor
{
    /// <summary>
    /// All static fields are overwritten on each GetPlayerAssessment call and act as shared scratch
    /// state between it and GetRandomRecommendedMonsterName.
    /// </summary>
    private static SectorRecommendationData secRecData;
    private static GameObject[] usedMonsters;
    private static MonsterDataTemplate[] usedMonstersData;
    private static MonsterDataInstance[] usedMonstersDataInstance;
    /// <summary>
    /// Stays null until the first assessment, which GetRandomRecommendedMonsterName checks for.
    /// </summary>
    private static List<MonsterDataTemplate> recMonsters;

    public static bool IsUsingRecommendations()
    {
        return MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_recommendationData.m_useRecommendations;
    }
    /*
     * Evaluates the setup the player has against the recommendation of a recsector.
     * Possible checks against the player, with varying weights:
     * 
     * # of monsters
     * Was a recommended monster
     * Highest level of monsters
     * Used a monster of the proper element
     * Creepling use
     *
     */
    public static string GetPlayerAssessment()
    {
        // The count, monster and element flags start true and are cleared when a check passes; the
        // level and creepling flags start false and are set by their checks.
        bool recommendedNumberOfMonsterProblem = true;
        bool recommendedMonsterProblem = true;
        bool recommendAvgLevelProblem = false;
        bool recommendElementProblem = true;
        bool recommendCreeplingProblem = false;

        secRecData = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_recommendationData;

        // Slots 0 to 2 are read directly, so at least three entries are expected; an empty slot
        // tests false through Unity's object-to-bool conversion.
        usedMonsters = new List<GameObject>(MonsterClient.Instance.MonsterObjects).ToArray();
        int numMonsters = 0;
        if (usedMonsters[0])
            numMonsters++;
        if (usedMonsters[1])
            numMonsters++;
        if (usedMonsters[2])
            numMonsters++;

        usedMonstersData = new List<MonsterDataTemplate>(MonsterClient.Instance.SelectedMonsterTemplates).ToArray();
        // Parallel to the template array; an entry stays null where its slot has no template.
        usedMonstersDataInstance = new MonsterDataInstance[3];
        if (usedMonstersData[0])
            usedMonstersDataInstance[0] = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(usedMonstersData[0]);
        if (usedMonstersData[1])
            usedMonstersDataInstance[1] = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(usedMonstersData[1]);
        if (usedMonstersData[2])
            usedMonstersDataInstance[2] = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(usedMonstersData[2]);

        recMonsters = new List<MonsterDataTemplate>();
        foreach (AssetRef assetRef in secRecData.m_recommendedMonsters)
        {
            recMonsters.Add(assetRef.GetGameObject().GetComponent<MonsterDataTemplate>());
        }

        EquipmentDataInstance transporterEquipType = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance("Monster Teleporter");

        // A recommended count of 0 or 1 is never flagged; for example, a recommendation of 3 with
        // two filled slots is flagged, and one with three filled slots is not.
        if (secRecData.m_numberOfMonsters <= 1 || numMonsters >= secRecData.m_numberOfMonsters)
            recommendedNumberOfMonsterProblem = false;

        foreach (MonsterDataTemplate monster in recMonsters)
        {
            // Matching is by object name, and one match in any slot against any recommended
            // monster clears the flag.
            if ((usedMonstersData[0]!=null && usedMonstersData[0].name.CompareTo(monster.name)==0) || (usedMonstersData[1]!=null && usedMonstersData[1].name.CompareTo(monster.name)==0) || (usedMonstersData[2] != null && usedMonstersData[2].name.CompareTo(monster.name) == 0))
                recommendedMonsterProblem = false;
        }
        // With no recommended monsters, there is nothing to miss.
        if (recMonsters.Count == 0)
            recommendedMonsterProblem = false;

        // Despite the flag's name, this takes the highest level among filled slots. For example,
        // levels 4 and 7 with an empty third slot give 7, so a minimum of 8 flags a problem.
        int maxMonsterLevel = 0;
        if (usedMonsters[0] && (usedMonstersDataInstance[0].Level > maxMonsterLevel))
            maxMonsterLevel = usedMonstersDataInstance[0].Level;
        if (usedMonsters[1] && (usedMonstersDataInstance[1].Level > maxMonsterLevel))
            maxMonsterLevel = usedMonstersDataInstance[1].Level;
        if (usedMonsters[2] && (usedMonstersDataInstance[2].Level > maxMonsterLevel))
            maxMonsterLevel = usedMonstersDataInstance[2].Level;

        if (maxMonsterLevel < secRecData.m_minMonsterLevel)
            recommendAvgLevelProblem = true;

        // ELEMENT_NONE means no element is required; otherwise any filled slot whose element
        // matches the required one clears the flag.
        if (secRecData.m_useElement == ElementType.ELEMENT_NONE)
            recommendElementProblem = false;
        else if ((usedMonsters[0] && usedMonsters[0].GetComponent<ElementBehaviorTemplate>().m_Element.GetComponent<Element>().ElementType == secRecData.m_useElement) || (usedMonsters[1] && usedMonsters[1].GetComponent<ElementBehaviorTemplate>().m_Element.GetComponent<Element>().ElementType == secRecData.m_useElement) || (usedMonsters[2] && usedMonsters[2].GetComponent<ElementBehaviorTemplate>().m_Element.GetComponent<Element>().ElementType == secRecData.m_useElement))
            recommendElementProblem = false;

        // Taken straight from the sector's setting, without looking at the player's setup.
        recommendCreeplingProblem = secRecData.m_recommendCreeplingUse;

        int totalWeight = 0;

        // Each pair holds a candidate text list and its selection weight.
        List<Pair<List<LocalizationText>, int>> weightedLists = new List<Pair<List<LocalizationText>, int>>();
        
        SectorRecommendationDataText dataText = MonsterClient.Instance.SectorConstants.m_sectorRecommendationText;
        SectorRecommendationDataWeights dataWeights = MonsterClient.Instance.SectorConstants.m_sectorRecommendationDataWeights;

        if (recommendedNumberOfMonsterProblem)
        {
            weightedLists.Add(new Pair<List<LocalizationText>, int>(dataText.m_recNumMonstersText, dataWeights.m_numMonstersWeight));
            totalWeight += dataWeights.m_numMonstersWeight;
        }
        if (recommendedMonsterProblem)
        {
            weightedLists.Add(new Pair<List<LocalizationText>, int>(dataText.m_recMonstersText, dataWeights.m_monsterChoiceWeight));
            totalWeight += dataWeights.m_monsterChoiceWeight;
        }
        if (recommendAvgLevelProblem)
        {
            weightedLists.Add(new Pair<List<LocalizationText>, int>(dataText.m_recLevelText, dataWeights.m_avgLevelWeight));
            totalWeight += dataWeights.m_avgLevelWeight;
        }
        if (recommendElementProblem)
        {
            // Only texts tied to the sector's required element are candidates.
            List<LocalizationText> elementRecommendations = new List<LocalizationText>();
            foreach (SectorRecommendationDataText.ElementRecommendationData elementRecData in dataText.m_recElementText)
            {
                if (elementRecData.m_associatedElement == secRecData.m_useElement)
                    elementRecommendations.Add(elementRecData.m_elementText);
            }
            weightedLists.Add(new Pair<List<LocalizationText>, int>(elementRecommendations, dataWeights.m_elementWeight));
            totalWeight += dataWeights.m_elementWeight;
        }
        if (recommendCreeplingProblem)
        {
            List<LocalizationText> creeplingRecommendations = new List<LocalizationText>();
            // Keeps only texts for creeplings the player has unlocked or that are in their
            // tutorial; creeplings with no player data are skipped.
            foreach (SectorRecommendationDataText.CreeplingRecommendationData creeplingRecData in dataText.m_recCreeplingsText)
            {
                CreeplingDataTemplate associatedCreepling = creeplingRecData.m_associatedCreepling.GetComponent<CreeplingDataTemplate>();
                CreeplingDataInstance playerCreeplingData = MonsterClient.Instance.PlayerDataManager.GetCreeplingDataInstance(associatedCreepling);
                if(playerCreeplingData != null)
                {
                    if(playerCreeplingData.Unlocked || CreeplingDataInstance.IsCreeplingTutorial(playerCreeplingData))
                    {
                        creeplingRecommendations.Add(creeplingRecData.m_creeplingText);
                    }
                }           
            }
            weightedLists.Add(new Pair<List<LocalizationText>, int>(creeplingRecommendations, dataWeights.m_creeplingWeight));
            totalWeight += dataWeights.m_creeplingWeight;
        }
        // Added unconditionally, so a hint can still be drawn when no check failed.
        weightedLists.Add(new Pair<List<LocalizationText>, int>(dataText.m_alwaysAvailableText, dataWeights.m_alwaysAvailableWeight));
        totalWeight += dataWeights.m_alwaysAvailableWeight;

        // With every weight zero, nothing can be drawn, so null is returned.
        if (totalWeight == 0)
            return null;

        List<LocalizationText> chosenLList = GetRandomByWeight(weightedLists, totalWeight);

        // A category can be chosen with an empty list, for example when no recommended creepling
        // is unlocked, and then this marker string is returned.
        if (chosenLList.Count == 0)
            return "$$NO ENTRIES IN RECOMMENDATION LIST FOR CHOSEN TYPE$$";

        MadlibBlock assessmentMadLib = new MadlibBlock();
        // The name fills the TOKEN_NAME placeholder in the chosen text.
        assessmentMadLib.AddArg<string>(Constants.TOKEN_NAME, GetRandomRecommendedMonsterName());
        return chosenLList[Random.Range(0, chosenLList.Count)].GetStringWithFormat(assessmentMadLib);
    }

    public static string GetRandomRecommendedMonsterName()
    {
        if (recMonsters != null && recMonsters.Count > 0)
            return recMonsters[Random.Range(0, recMonsters.Count)].LocalizedName;
        // Returns the literal text "NULL" when no assessment has run or none was recommended.
        return "NULL";
    }

    /// <summary>
    /// Chooses one key with chance proportional to its weight. For example, with weights 3, 0 and 5
    /// (total 8), a roll of 0 to 2 picks the first key. A roll of 3 to 7 skips the zero-weight key
    /// and picks the third, so zero weights are never chosen.
    /// </summary>
    private static T GetRandomByWeight<T>(List<Pair<T, int>> a_keyWeightPairs, int a_totalWeight)
    {
        // The integer Range excludes the maximum, so the roll is 0 to total-1.
        int targetChoice = Random.Range(0, a_totalWeight); //must be non-negative
        //uses a linear search to determine which one was chosen
        foreach (Pair<T, int> pair in a_keyWeightPairs)
        {
            if (targetChoice < pair.Second)
            {
                return pair.First;
            }
            targetChoice -= pair.Second;
        }
        // Reached only when the roll is not below the sum of the weights, such as when the passed
        // total exceeds that sum.
        return default(T);
    }
}
