/*
 * Configures a currency that a sector produces over time: the length of one generation period in
 * seconds, which currency is paid, and a payout for each star count from zero to four.
 * GetCurrencyPayout picks the payout for a star count, and GetResourceType converts the currency
 * kind into the player-data resource type.
 */
using UnityEngine;

[System.Serializable]
[PropertyFlags(Save = PropertyFlags.PF_SAVE)]
public class SectorCurrencyGenerationData
{
	public enum CurrencyType
	{
		BasicCurrency,
		PremiumCurrency,
	}	
		
	public int m_startSector = 0;
	
	public int m_endSector = 0;
	
	public CurrencyType m_currencyType = CurrencyType.BasicCurrency;
	
	public int m_generationTimeInSeconds = 60;
	
	public int m_payoutStars0 = 0;
	
	public int m_payoutStars1 = 0;
	
	public int m_payoutStars2 = 0;
	
	public int m_payoutStars3 = 0;
	
	public int m_payoutStars4 = 0;
	
	public int GetCurrencyPayout(int a_starCount)
	{
		int payout = 0;
		switch(a_starCount)
		{
		case 0:
			{
				payout = m_payoutStars0;
			}
			break;
		case 1:
			{
				payout = m_payoutStars1;
			}
			break;
		case 2:
			{
				payout = m_payoutStars2;
			}
			break;
		case 3:
			{
				payout = m_payoutStars3;
			}
			break;
		case 4:
			{
				payout = m_payoutStars4;
			}
			break;
		}
		
		return payout;
	}
	
	public PlayerDataManager.ResourceType GetResourceType()
	{
		// Any currency kind other than PremiumCurrency maps to the basic resource.
		PlayerDataManager.ResourceType type = PlayerDataManager.ResourceType.RESOURCE_BASIC;
		if(m_currencyType == CurrencyType.PremiumCurrency)
		{
			type = PlayerDataManager.ResourceType.RESOURCE_PREMIUM;
		}
		return type;
	}
	
	public override string ToString()
	{
		return string.Format (
			"SectorGenerationData - GenerationTime[{0}] : CurrencyType[{1}] : PayoutStars0[{2}] : PayoutStars1[{3}] : PayoutStars2[{4}] : PayoutStars3[{5}] : PayoutStars4[{6}]",
			m_generationTimeInSeconds, 
			m_currencyType, 
			m_payoutStars0, 
			m_payoutStars1, 
			m_payoutStars2, 
			m_payoutStars3, 
			m_payoutStars4);
	}
}
