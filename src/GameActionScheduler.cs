/*
 * Runs each registered GameActionBehavior's update in turn from a queue, within a per-frame time
 * budget, while a dictionary keyed by instance ID records what is registered. Unregistering nulls
 * the entry, and the next update pass drops the behavior once it runs no action and has no next
 * context.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameActionScheduler : MonoBehaviour {		
	/// <summary>
	/// Time budget in seconds (3 ms) for one Update call.
	/// </summary>
	protected const float MAX_UPDATE_TIME = 0.003f;
	
	protected Queue<GameActionBehavior> ProcessQueue = new Queue<GameActionBehavior>();
	protected Dictionary<int, GameActionBehavior> ProcessDict = new Dictionary<int, GameActionBehavior>();
		
	public void Update() {
		// Snapshot of the count, so re-enqueued behaviors are visited at most once per frame.
		int processCount = ProcessQueue.Count;
		float startTime = Time.realtimeSinceStartup;
		while(processCount-- > 0 && (Time.realtimeSinceStartup - startTime) <= MAX_UPDATE_TIME) {
			bool addToQueue = true;
			
			GameActionBehavior behavior = ProcessQueue.Dequeue();
			int id = behavior.GetInstanceID();
			if(behavior == null || !behavior) {//标记behavior为已删除	
				ProcessDict.Remove(id);
				addToQueue = false;
			}
			else if(ProcessDict[id] == null){//标记behavior为已关闭
				if(!behavior.IsRunningAction() && behavior.GetNextContext() == null) {
					ProcessDict.Remove(id);
					addToQueue = false;
				}
				else {
					ProcessDict[id] = behavior;
				}
			}
						
			if(addToQueue) {			
				// Inactive objects stay queued but skip their update.
				if(behavior && behavior.gameObject.activeInHierarchy) {				
					behavior.RunUpdate();
				}
				
				ProcessQueue.Enqueue(behavior);
			}
		}
	}

	void OnApplicationQuit()
	{
		ProcessQueue.Clear();
	}
	public void RegisterBehavior(GameActionBehavior a_behavior) {
		if(a_behavior == null)
			return;
		
		int id = a_behavior.GetInstanceID();
		// A duplicate registration is ignored, even if the entry was nulled by unregistering.
		if(!ProcessDict.ContainsKey(id)) {
			ProcessQueue.Enqueue(a_behavior);
			ProcessDict[id] = a_behavior;
		}
	}
	
	public void UnregisterBehavior(GameActionBehavior a_behavior) {
		if(a_behavior == null) {
			return;
		}
		
		int id = a_behavior.GetInstanceID();
		if(ProcessDict.ContainsKey(id)) {
			// Only marked here; Update removes it from the queue.
			ProcessDict[id] = null;
		}
	}
	
	public bool IsRegistered(GameActionBehavior a_behavior) {
		if(a_behavior == null) {
			return false;
		}
		
		int id = a_behavior.GetInstanceID();
		return ProcessDict.ContainsKey(id);
	}
}
