using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Makes core objects: adds the CoreObject, then for each BehaviorTemplate on the object the
/// BehaviorInstance its BehaviorName() names, initialised with that template.
/// </summary>
public class CoreObjectFactory
{
	private const string SUB_SYSTEM = "CoreObjectFactory";

	public static readonly CoreObjectFactory cofSingleton = new CoreObjectFactory();

	private Dictionary<string, Type> m_behaviorTypes = new Dictionary<string, Type>();

	public static CoreObjectFactory Instance()
	{
		return cofSingleton;
	}

	/// <summary>
	/// Makes a_object a core object and, unless a_bAddToWorld is false (the pool makes its objects
	/// ahead of use and adds them when they are taken), adds it to the world. An object that is
	/// already a core object, or a copy of one, gets its instances initialised again.
	/// </summary>
	public CoreObject CreateCoreObject(GameObject a_object, bool a_bAddToWorld = true)
	{
		if (a_object == null)
		{
			return null;
		}

		CoreObject coreObject = a_object.GetComponent<CoreObject>();
		if (coreObject == null)
		{
			coreObject = a_object.AddComponent<CoreObject>();
		}
		coreObject.AssignGlobalID();
		coreObject.ClearBehaviors();

		foreach (BehaviorTemplate template in a_object.GetComponents<BehaviorTemplate>())
		{
			string behaviorName = template.BehaviorName();
			if (string.IsNullOrEmpty(behaviorName))
			{
				continue;
			}

			Type behaviorType = GetBehaviorType(behaviorName);
			if (behaviorType == null)
			{
				Logger.LogError(SUB_SYSTEM, string.Format("{0} on {1} names unknown behavior {2}", template.GetType().Name, a_object.name, behaviorName));
				continue;
			}

			BehaviorInstance behavior = a_object.GetComponent(behaviorType) as BehaviorInstance;
			if (behavior == null)
			{
				behavior = (BehaviorInstance)a_object.AddComponent(behaviorType);
			}
			coreObject.AddBehavior(behavior);
			behavior.InitBehavior(template);
		}

		if (a_bAddToWorld)
		{
			coreObject.OnAddToWorld();
		}
		return coreObject;
	}

	/// <summary>
	/// Copies the prefab whose asset ID (its TemplateID) is a_templateID and makes the copy a core
	/// object in the world.
	/// </summary>
	public GameObject InstantiateByID(int a_templateID)
	{
		GameObject prefab = AssetFactory.Instance().LoadAssetByID(a_templateID) as GameObject;
		if (prefab == null)
		{
			Logger.LogError(SUB_SYSTEM, "No prefab for template ID " + a_templateID);
			return null;
		}

		GameObject newObject = (GameObject)UnityEngine.Object.Instantiate(prefab);
		CreateCoreObject(newObject);
		return newObject;
	}

	public GameObject InstantiateByName(string a_prefabName)
	{
		int templateID = AssetFactory.Instance().FindIDByObjectName(a_prefabName, false);
		if (templateID == 0)
		{
			Logger.LogError(SUB_SYSTEM, "No prefab named " + a_prefabName);
			return null;
		}
		return InstantiateByID(templateID);
	}

	private Type GetBehaviorType(string a_name)
	{
		Type behaviorType;
		if (m_behaviorTypes.TryGetValue(a_name, out behaviorType))
		{
			return behaviorType;
		}

		behaviorType = typeof(BehaviorInstance).Assembly.GetType(a_name);
		if (behaviorType == null)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				behaviorType = assembly.GetType(a_name);
				if (behaviorType != null)
				{
					break;
				}
			}
		}
		if (behaviorType != null && !typeof(BehaviorInstance).IsAssignableFrom(behaviorType))
		{
			behaviorType = null;
		}

		m_behaviorTypes[a_name] = behaviorType;
		return behaviorType;
	}
}
