/*
 * Plain data holder grouping a Live2D model with its textures, physics, pose and string-keyed
 * tables; fields stay null or zero until assigned.
 */
using UnityEngine;
using System.Collections.Generic;
using live2d;

public class LAppModelSetting
{
		public Live2DModelUnity Model;
		public float Scale;
		public List<Texture2D> Textures;
		public L2DPhysics Physics;
		public L2DPose Pose;
		public Dictionary<string, AMotion> Expressions;
		public Dictionary<string, float> Layout;
		/// <summary>
		/// Each key maps to a list, so one name can hold several motions.
		/// </summary>
		public Dictionary<string, List<L2DMotion>> Motions;
		public Dictionary<string, string> HitArea;
		public Dictionary<string, float> InitParams;
		public Dictionary<string, float> InitPartsVisibles;
}
