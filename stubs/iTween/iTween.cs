// Stand-in for the iTween add-on: a small working tweener for MoveTo and ScaleTo with the keys
// the project passes (position, scale, time, islocal, looptype "pingpong", easetype, oncomplete,
// oncompletetarget, oncompleteparams), run by the frames of the engine stand-in.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutExpo }

	bool scaling, local, pingpong;
	Vector3 from, to;
	float time = 1f, elapsed;
	EaseType ease = EaseType.easeOutExpo;
	Hashtable args;

	public static Hashtable Hash(params object[] args)
	{
		var table = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, false); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, true); }

	static void Launch(GameObject target, Hashtable args, bool scaling)
	{
		var tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.scaling = scaling;
		tween.local = args.ContainsKey("islocal") && (bool)args["islocal"];
		tween.pingpong = "pingpong".Equals(args["looptype"]);
		if (args.ContainsKey("time")) tween.time = System.Convert.ToSingle(args["time"]);
		// Only these two ease types exist in this stub, and the easetype value must be this enum;
		// iTween itself defines many more and also accepts a type's name as a string.
		if (args.ContainsKey("easetype")) tween.ease = (EaseType)args["easetype"];
		tween.from = tween.Value;
		tween.to = (Vector3)args[scaling ? "scale" : "position"];
	}

	Vector3 Value
	{
		get { return scaling ? transform.localScale : (local ? transform.localPosition : transform.position); }
		set { if (scaling) transform.localScale = value; else if (local) transform.localPosition = value; else transform.position = value; }
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		float t = Mathf.Clamp(elapsed / time, 0f, 1f);
		float eased = ease == EaseType.linear ? t : (t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t));
		Value = from + (to - from) * eased;
		if (t < 1f) return;
		if (pingpong)
		{
			Vector3 swap = from; from = to; to = swap;
			elapsed = 0f;
			return;
		}
		Destroy(this);
		if (args.ContainsKey("oncomplete"))
		{
			GameObject target = args.ContainsKey("oncompletetarget") ? (GameObject)args["oncompletetarget"] : gameObject;
			target.SendMessage((string)args["oncomplete"], args["oncompleteparams"]);
		}
	}
}
