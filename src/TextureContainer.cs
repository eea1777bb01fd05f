/*
 * Holds a saved NGUITexture reference and lets the container be cast to it explicitly.
 */
using UnityEngine;

public class TextureContainer : MonoBehaviour
{
   [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
   public NGUITexture m_texture;

   public static explicit operator NGUITexture(TextureContainer rh)
   {
      // A null container casts to null.
      return (rh != null) ? rh.m_texture : null;
   }
}
