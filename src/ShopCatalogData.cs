/*
 * Component holding shop catalogue data: monster products and two lists of banner definitions.
 * Each definition maps a catalogue banner name to an icon and localized text. Plain banners match
 * the whole name, ignoring case. Mad-lib banners match one word of a two-word name and insert the
 * other word into their text through a token.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ShopCatalogData : MonoBehaviour
{
	#region BannerData
	[Serializable]
	[PropertyFlags( PropertyFlags.PF_DEFAULT )]
	public class BannerData
	{
		public string m_webBannerName = null;
		public NGUITextureRef m_bannerIconRef = new NGUITextureRef();
		public LocalizationText m_bannerText = new LocalizationText();

		public virtual bool IsValidBannerName( string a_banner )
		{
			// Both sides are lowercased, so the match ignores case; for example, "Sale" matches
			// "SALE".
			return m_webBannerName.ToLower() == a_banner.ToLower();
		}

		public virtual string GetBannerText( string a_banner )
		{
			return m_bannerText.Text;
		}
	}

	[Serializable]
	[PropertyFlags( PropertyFlags.PF_DEFAULT )]
	public class BannerMadLibData : BannerData
	{
		public enum BannerNamePosition
		{
			Post,
			Pre
		}

		public string m_token;
		public BannerNamePosition m_bannerNamePosition = BannerNamePosition.Post;

		public override bool IsValidBannerName( string a_banner )
		{
			// The name must split into exactly two words on spaces. With Post the second word must
			// match, so "Gold SALE" matches a banner named "sale".
			string[] bannerNames = a_banner.Split( ' ' );
			if( bannerNames.Length != 2 )
			{
				return false;
			}

			string bannerName = null;
			if( m_bannerNamePosition == BannerNamePosition.Post )
			{
				bannerName = bannerNames[ 1 ];
			}
			else
			{
				bannerName = bannerNames[ 0 ];
			}

			return bannerName.ToLower() == m_webBannerName.ToLower();
		}

		public override string GetBannerText( string a_banner )
		{
			string[] bannerNames = a_banner.Split( ' ' );
			if( bannerNames.Length != 2 )
			{
				return null;
			}

			// Takes the word the match did not use. For "Gold SALE" with Post, the token receives
			// "Gold".
			string bannerName = null;
			if( m_bannerNamePosition == BannerNamePosition.Post )
			{
				bannerName = bannerNames[ 0 ];
			}
			else
			{
				bannerName = bannerNames[ 1 ];
			}

			L10N.MadlibBlock madLibBlock = new L10N.MadlibBlock();
			madLibBlock.AddArg<string>( m_token, bannerName );

			return m_bannerText.GetStringWithFormat( madLibBlock );
		}
	}
	#endregion

	public List<MonsterProduct> m_monsterProducts = new List<MonsterProduct>();
	public List<BannerData> m_bannerData = new List<BannerData>();
	public List<BannerMadLibData> m_bannerMadLibData = new List<BannerMadLibData>();
}
