/*
 * Holds a named asset object and its base type, and has a bool-returning Load.
 */
using System;


    public interface ISerializedAsset
    {
        Type GetBaseType();
        string GetAssetName();
        void SetAssetName(string a_sAssetName);

        object GetAsset();
        void SetAsset(object a_pObject);

        bool Load();
    }
