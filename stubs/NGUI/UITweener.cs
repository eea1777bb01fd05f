// Stand-in for the NGUI plug-in: UITweener and the tweens the game uses (TweenPosition, TweenScale,
// TweenRotation, TweenColor, TweenAlpha, TweenWidth, TweenHeight). A tween is a behaviour updated by
// the engine stand-in's frame loop: after its delay it moves its factor by deltaTime / duration, samples
// from..to through its easing method or curve, and when a Once tween reaches its end it disables
// itself and runs onFinished with UITweener.current set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
	public enum Style { Once, Loop, PingPong }

	/// <summary>The tween whose onFinished list is running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// <summary>Shapes the factor when set (else the method does).</summary>
	public AnimationCurve animationCurve;
	/// <summary>Runs on unscaled time (while the game is paused too).</summary>
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;
	/// <summary>Lets several tweens on one object be played as a group.</summary>
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted;
	float mDelayLeft;
	float mFactor;
	float mDirection = 1f;

	/// <summary>Where the tween is, 0 (from) .. 1 (to).</summary>
	public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }
	public bool isForward { get { return mDirection > 0f; } }
	public float amountPerDelta { get { return duration > 0f ? mDirection / duration : 1000f * mDirection; } }

	protected virtual void Start() { Update(); }

	protected virtual void Update()
	{
		float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted)
		{
			mStarted = true;
			mDelayLeft = delay;
			dt = 0f;
		}
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= dt;
			if (mDelayLeft > 0f) return;
			dt = -mDelayLeft;
			mDelayLeft = 0f;
		}

		bool finished = false;
		if (duration <= 0f) { mFactor = mDirection > 0f ? 1f : 0f; finished = style == Style.Once; }
		else
		{
			mFactor += dt * mDirection / duration;
			if (style == Style.Loop)
			{
				if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
				else if (mFactor < 0f) mFactor += Mathf.Ceil(-mFactor);
			}
			else if (style == Style.PingPong)
			{
				if (mFactor > 1f) { mFactor = 2f - mFactor; mDirection = -mDirection; }
				else if (mFactor < 0f) { mFactor = -mFactor; mDirection = -mDirection; }
				mFactor = Mathf.Clamp01(mFactor);
			}
			else if (mFactor >= 1f || mFactor <= 0f)
			{
				mFactor = Mathf.Clamp01(mFactor);
				finished = (mDirection > 0f && mFactor >= 1f) || (mDirection < 0f && mFactor <= 0f);
			}
		}

		Sample(mFactor, finished);
		if (finished) Finish();
	}

	void Finish()
	{
		enabled = false;
		if (current != null) return;
		current = this;
		try
		{
			EventDelegate.Execute(onFinished);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		finally { current = null; }
	}

	/// <summary>Applies the value at factor (0..1) after the easing method or curve.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				if (steeperCurves) val *= val;
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				if (steeperCurves) { val = 1f - val; val = 1f - val * val; }
				break;
			case Method.EaseInOut:
				val = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * val);
				break;
			case Method.BounceIn: val = Bounce(val); break;
			case Method.BounceOut: val = 1f - Bounce(1f - val); break;
		}
		if (animationCurve != null && animationCurve.length > 0) val = animationCurve.Evaluate(val);
		OnUpdate(val, isFinished);
	}

	static float Bounce(float val)
	{
		if (val < 0.363636f) return 7.5685f * val * val;
		if (val < 0.727272f) { val -= 0.545454f; return 7.5625f * val * val + 0.75f; }
		if (val < 0.90909f) { val -= 0.818181f; return 7.5625f * val * val + 0.9375f; }
		val -= 0.9545454f;
		return 7.5625f * val * val + 0.984375f;
	}

	/// <summary>Applies the eased factor to the tweened property.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	public void Play() { Play(true); }
	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// <summary>Plays towards 'to' (forward) or 'from'; restarting a finished tween finishes it again.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1f : -1f;
		enabled = true;
	}

	public void Toggle() { Play(mDirection < 0f); }

	/// <summary>Back to the start of the current direction, delay to wait again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }

	/// <summary>Has the UITable above the object lay out again (for tweens that resize a cell).</summary>
	protected void RepositionTable()
	{
		UITable table = NGUITools.FindInParents<UITable>(gameObject);
		if (table != null) table.repositionNow = true;
	}

	/// <summary>The object's tween of type T (added when missing), restarted as a Once tween over duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.mDirection = 1f;
		comp.duration = duration;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.enabled = true;
		return comp;
	}
}

/// <summary>The tweens of one value between from and to; value reads and sets the tweened property.</summary>
public abstract class ValueTweener<T> : UITweener
{
	public T from;
	public T to;

	public abstract T value { get; set; }

	public override void SetStartToCurrentValue() { from = value; }
	public override void SetEndToCurrentValue() { to = value; }

	/// <summary>Ends a Begin: from the current value to a_to, reached at once for a zero duration.</summary>
	protected static TT Towards<TT>(TT comp, T a_to) where TT : ValueTweener<T>
	{
		comp.from = comp.value;
		comp.to = a_to;
		if (comp.duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenPosition : ValueTweener<Vector3>
{
	public bool worldSpace = false;

	Transform mTrans;
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }

	public override Vector3 value
	{
		get { return worldSpace ? cachedTransform.position : cachedTransform.localPosition; }
		set { if (worldSpace) cachedTransform.position = value; else cachedTransform.localPosition = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos) { return Begin(go, duration, pos, false); }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
	{
		TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
		comp.worldSpace = worldSpace;
		return Towards(comp, pos);
	}
}

public class TweenScale : ValueTweener<Vector3>
{
	public bool updateTable = false;

	Transform mTrans;
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public override Vector3 value { get { return cachedTransform.localScale; } set { cachedTransform.localScale = value; } }

	public TweenScale() { from = to = Vector3.one; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
		if (updateTable) RepositionTable();
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale) { return Towards(UITweener.Begin<TweenScale>(go, duration), scale); }
}

public class TweenRotation : UITweener
{
	/// <summary>Euler angles in degrees; each axis is interpolated, so turns above 180 degrees keep their way round.</summary>
	public Vector3 from;
	public Vector3 to;

	Transform mTrans;
	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public Quaternion value { get { return cachedTransform.localRotation; } set { cachedTransform.localRotation = value; } }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Quaternion.Euler(from * (1f - factor) + to * factor);
	}

	public override void SetStartToCurrentValue() { from = value.eulerAngles; }
	public override void SetEndToCurrentValue() { to = value.eulerAngles; }

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
	{
		TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
		comp.from = comp.value.eulerAngles;
		comp.to = rot.eulerAngles;
		if (duration <= 0f) { comp.Sample(1f, true); comp.enabled = false; }
		return comp;
	}
}

public class TweenColor : ValueTweener<Color>
{
	public override Color value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
	}

	public TweenColor() { from = to = Color.white; }

	protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }

	public static TweenColor Begin(GameObject go, float duration, Color color) { return Towards(UITweener.Begin<TweenColor>(go, duration), color); }
}

public class TweenAlpha : ValueTweener<float>
{
	/// <summary>The alpha of the object's widget, else of its panel.</summary>
	public override float value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			return p != null ? p.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) { w.alpha = value; return; }
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) p.alpha = value;
		}
	}

	public TweenAlpha() { from = to = 1f; }

	protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) { return Towards(UITweener.Begin<TweenAlpha>(go, duration), alpha); }
}

/// <summary>TweenWidth and TweenHeight: a size of the object's widget, in whole units.</summary>
public abstract class TweenWidgetSize : ValueTweener<int>
{
	public bool updateTable = false;

	protected TweenWidgetSize() { from = to = 100; }

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = Mathf.RoundToInt(from * (1f - factor) + to * factor);
		if (updateTable) RepositionTable();
	}
}

public class TweenWidth : TweenWidgetSize
{
	public override int value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.width : 0; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.width = value; }
	}
}

public class TweenHeight : TweenWidgetSize
{
	public override int value
	{
		get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.height : 0; }
		set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.height = value; }
	}
}
