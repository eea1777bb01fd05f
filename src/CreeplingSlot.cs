using UnityEngine;

[System.Serializable]
public class CreeplingSlot 
{
	/// <summary>
	/// Gets or sets the creepling instance.
	/// </summary>
	/// <value>
	/// The creepling instance. Will be null if there isn't one stored
	/// </value>	
	public CreeplingDataInstance CreeplingInstance {get;set;}

	
	public GameObject m_creeplingButton = null;											//a reference to gameobject that will be enabled or disabled to show it is in use
	public UISprite m_creeplingIcon = null;												//a reference to a UISprite where the sprite will be rendered
	public UISprite m_creeplingCooldownSprite = null;									//a reference to a UISprite which will be used to create the cooldown effect. The sprites fillAmount will be changed dependant on the cooldown time elapsed
	public UILabel m_creeplingCountLabel = null;										//a reference to a UILabel that will depict the amount owned of this creepling
	public GameObject m_purchaseObject = null;											//a reference to a GameObject that is enabled when a creepling slot needs to be purchased (i.e. the slot is locked)
	public GameObject m_refreshFlashParent = null;										//a reference to a flash effect gameobject parent. This effect will play when this creepling slot refreshes its data
	
	/// <summary>
	/// Of all the fields in this class, only m_pipIcon carries the PF_SAVE flag.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public NGUITexture m_pipIcon = null;												//a reference to a NGUITexture where the pip icon will be rendered while this creepling slot is in use. The assigned texture will be based off the number of pips this creepling has within it's data instance.
	
	
	//Gets or sets the flag which determines whether or not this creepling slot is locked to the player and cannot be used
	public bool IsLocked {get; set;}
}
