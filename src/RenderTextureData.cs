/*
 * Holds serializable render-target settings and builds a temporary RenderTexture from them,
 * applying wrap and filter modes after it is allocated.
 */
using UnityEngine;

[System.Serializable]
public class RenderTextureData
{
	public enum AntiAliasing
	{
		/// <summary>
		/// The enum values are cast to int and passed straight to GetTemporary as the sample count
		/// and the depth bits.
		/// </summary>
		None = 1,
		_2Samples = 2,
		_4Samples = 4,
		_8Samples = 8
	}

	public enum DepthBuffer
	{
		None = 0,
		_16bit = 16,
		_24bit = 24
	}

	public RenderTextureFormat m_format;
	public RenderTextureReadWrite m_readWrite;
	public int m_width = 512;
	public int m_height = 512;
	public AntiAliasing m_antiAliasing = AntiAliasing.None;
	public DepthBuffer m_depthBuffer = DepthBuffer._24bit;
	public TextureWrapMode m_wrapMode = TextureWrapMode.Clamp;
	public FilterMode m_filterMode = FilterMode.Bilinear;

	public RenderTexture GetTemporaryTexture()
	{
		RenderTexture target = RenderTexture.GetTemporary
		(
			m_width,
			m_height,
			(int)m_depthBuffer,
			m_format,
			m_readWrite,
			(int)m_antiAliasing
		);

		// Logs the failure and returns null, so callers must check the result.
		if (target == null)
		{
			Platform.Logging.Logger.LogError("RenderTextureData", "Failed on RenderTexture.GetTemporary()");
			return null;
		}

		// These two settings are not GetTemporary arguments, so they are set on the returned
		// texture.
		target.wrapMode = m_wrapMode;
		target.filterMode = m_filterMode;

		return target;
	}
}
