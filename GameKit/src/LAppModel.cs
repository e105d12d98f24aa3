using UnityEngine;
using live2d;

/// <summary>
/// Shows a character on its canvas: the model of the setting it is given, with its textures,
/// init params and init parts visibles; every frame it plays the motions it was told to start,
/// updates the model and draws it with the canvas's matrix.
/// </summary>
public class LAppModel : MonoBehaviour
{
	private LAppModelSetting setting;
	private MotionQueueManager motionManager = new MotionQueueManager();

	public void SetModelSetting(LAppModelSetting modelSetting)
	{
		setting = modelSetting;
		Live2DModelUnity model = setting.Model;
		for (int i = 0; i < setting.Textures.Count; i++)
		{
			model.setTexture(i, setting.Textures[i]);
		}
		foreach (var param in setting.InitParams)
		{
			model.setParamFloat(param.Key, param.Value);
		}
		foreach (var parts in setting.InitPartsVisibles)
		{
			model.setPartsOpacity(parts.Key, parts.Value);
		}
	}

	/// <summary>
	/// Starts motion number no of the group, with its voice.
	/// </summary>
	public void StartMotion(string group, int no)
	{
		L2DMotion motion = setting.Motions[group][no];
		motionManager.startMotion(motion.Motion);
		if (motion.Voice != null)
		{
			AudioSource voice = GetComponent<AudioSource>();
			if (voice == null)
			{
				voice = gameObject.AddComponent<AudioSource>();
			}
			voice.clip = motion.Voice;
			voice.Play();
		}
	}

	void Update()
	{
		if (setting == null)
		{
			return;
		}
		Live2DModelUnity model = setting.Model;
		UtSystem.setUserTimeMSec((long)(Time.time * 1000));
		motionManager.updateParam(model);
		model.update();

		// The canvas quad spans -10..10 on its x and z: the model's canvas maps onto it, its y
		// down the quad's z, its depth along the quad's normal.
		float scale = setting.Scale;
		Matrix4x4 canvas = Matrix4x4.identity;
		canvas.m00 = 20f * scale / model.getCanvasWidth();
		canvas.m03 = -10f * scale;
		canvas.m11 = 0f;
		canvas.m12 = 1f;
		canvas.m21 = -20f * scale / model.getCanvasHeight();
		canvas.m22 = 0f;
		canvas.m23 = 10f * scale;
		model.setMatrix(transform.localToWorldMatrix * canvas);
		model.draw();
	}
}
