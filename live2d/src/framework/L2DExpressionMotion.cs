using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace live2d
{
	/// <summary>
	/// An expression: { "fade_in", "fade_out", "params": [{ "id", "val", "calc": "set" | "add" | "mult" }] }.
	/// Played as a motion, it moves each parameter by the motion's weight toward its target: the value
	/// (set), the parameter's default plus the value (add) or the default times the value (mult).
	/// </summary>
	public class L2DExpressionMotion : AMotion
	{
		private const string CalcAdd = "add";
		private const string CalcMultiply = "mult";

		private List<string> paramIds = new List<string>();
		private List<float> values = new List<float>();
		private List<string> calcs = new List<string>();

		public static L2DExpressionMotion loadJson(TextAsset json)
		{
			JsonElement root = JsonDocument.Parse(json.bytes).RootElement;
			L2DExpressionMotion expression = new L2DExpressionMotion();
			JsonElement e;
			if (root.TryGetProperty("fade_in", out e))
			{
				expression.setFadeIn(e.GetInt32());
			}
			if (root.TryGetProperty("fade_out", out e))
			{
				expression.setFadeOut(e.GetInt32());
			}
			foreach (JsonElement param in root.GetProperty("params").EnumerateArray())
			{
				expression.paramIds.Add(param.GetProperty("id").GetString());
				expression.values.Add(param.GetProperty("val").GetSingle());
				expression.calcs.Add(param.TryGetProperty("calc", out e) ? e.GetString() : "add");
			}
			return expression;
		}

		public override void updateParamExe(ALive2DModel model, long timeMSec, float weight, MotionQueueEnt motionQueueEnt)
		{
			for (int i = 0; i < paramIds.Count; i++)
			{
				float current = model.getParamFloat(paramIds[i]);
				float target;
				if (calcs[i] == CalcAdd)
				{
					target = model.getParamDefault(paramIds[i]) + values[i];
				}
				else if (calcs[i] == CalcMultiply)
				{
					target = model.getParamDefault(paramIds[i]) * values[i];
				}
				else
				{
					target = values[i];
				}
				model.setParamFloat(paramIds[i], current + (target - current) * weight);
			}
		}
	}
}
