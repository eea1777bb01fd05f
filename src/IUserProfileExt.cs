/*
 * Loads a profile image at a given size with a callback, and clears it.
 */
using System;
using UnityEngine;

public interface IUserProfileExt
{
    void ClearImage();
    void LoadImage(int a_width, int a_height, Action<bool> a_callback);
    bool IsImageLoaded(int a_width, int a_height);
}
