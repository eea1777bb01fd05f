/*
 * Holds an object, its type, and the Unity GameObject that owns it.
 */
using System;
using UnityEngine;


    public interface ISerializedObject
    {
        Type GetObjectType();

        GameObject GetObjectOwner();
        void SetObjectOwner(GameObject a_pOwner);

        void SetObject(object a_pObject);
        object GetObject();
    }
