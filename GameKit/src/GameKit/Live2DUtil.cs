/*
 * Builds Live2D display objects. CreateLive2DCanvas makes a textured quad GameObject carrying an
 * LAppModel and a MeshCollider. CreateModelSetting turns a ModelSetting into an LAppModelSetting
 * holding the parsed model, textures, physics, pose, expressions, layout, hit areas, initial
 * values, sounds and motions. Most resources have a path or list under a key with an s_ prefix and
 * one without. The s_ ones load from the asset bundle of the given WWW, the others from FileUtil
 * or Resources. Private converters parse each TextAsset with the Live2D loaders.
 */
namespace GameKit {
using UnityEngine;
using live2d;
using System.Collections.Generic;
using live2d.util;
using System.Text;

public static class Live2DUtil {

	public static GameObject CreateLive2DCanvas(Vector2 position){
		var canvas = new GameObject("Live2D_Canvas");
		canvas.transform.localPosition = new Vector3(position.x,position.y,0);

		/* canvasの向き、大きさ設定 */
		canvas.transform.Rotate(270,0,0);
		// The vertices span -10 to 10, so 0.08 makes the quad 1.6 units wide and deep; Y stays 1
		// because the mesh is flat.
		canvas.transform.localScale = new Vector3(0.08f,1,0.08f);

		/* meshFilterの生成 */
		MeshFilter meshFilter = canvas.AddComponent<MeshFilter>();   
		meshFilter.mesh = new Mesh();
		var mesh = meshFilter.sharedMesh;
		mesh.name = "Live2D_Canvas";
		mesh.vertices = new Vector3[] {
			new Vector3(-10, 0f, 10),
			new Vector3(10, 0f, 10),
			new Vector3(10, 0f, -10),
			new Vector3(-10, 0f, -10),
		};
		
		mesh.triangles = new int[] { 
			0, 1 ,2, 
			2, 3, 0, 
		};
		
		// UV (0,1) goes to vertex 0 at z = 10, and the 270-degree turn about X maps local +Z to
		// world +Y, so the texture's top edge is drawn upward.
		mesh.uv = new Vector2[] { 
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0),
			new Vector2(0, 0),
		};
		mesh.RecalculateNormals ();
		mesh.RecalculateBounds();
		mesh.Optimize();

		/* LAppModelコンポーネントの追加 */
		canvas.AddComponent("LAppModel");
			
		/* MeshColliderコンポーネントの追加 */
		canvas.AddComponent<MeshCollider>();
		
		return canvas;
	}
	
	/// <summary>
	/// AssetBundleのURLを返す
	/// </summary>
	/// <param name="modelSetting">Model setting.</param>
	public static string AssetBundleURL(ModelSetting modelSetting)
	{
		// モデルファイルの設定のためのファイル情報
		Dictionary<string, string> assetBundleModelFile = modelSetting.getAssetBundleURL();
		// The dictionary indexer throws KeyNotFoundException when getAssetBundleURL returns no
		// entry under this key.
		string key = "s_a_url";
		return assetBundleModelFile[key];
	}

	/// <summary>
	/// Creates the model setting.
	/// </summary>
	/// <returns>The model setting.</returns>
	/// <param name="modelSetting">Model setting.</param>
	public static LAppModelSetting CreateModelSetting(ModelSetting modelSetting, WWW www = null)
	{
		// A non-null s_ entry is loaded from the WWW's asset bundle, so a www must be passed
		// whenever any s_ entry is set.
		LAppModelSetting result = new LAppModelSetting();
		
		// アセットバンドルが使われている場合は前もってメモリに展開してあるので、loadしない
		AssetBundle assetBundle = null;
		if(www != null){
			assetBundle = www.assetBundle;
		}

		// モデルファイルの設定のためのファイル情報
		Dictionary<string, string> modelFile = modelSetting.getModelFile();
		// Both keys are read with the indexer, so getModelFile must contain s_model and model even
		// when one of them is null.
		string s_modelPath = modelFile["s_model"];
		string modelPath = modelFile["model"];
		/* モデル定義の作成 */
		TextAsset modelText = null;
		if(s_modelPath != null){
			modelText = assetBundle.Load(s_modelPath,typeof(TextAsset)) as TextAsset; 
		}else{
			modelText = FileUtil.ReadTextAsset(modelPath); 
		}
		result.Model = convertLive2DModel(modelText);

		/* Modelの拡大率*/
		result.Scale = modelSetting.getScale();

		/* テクスチャの作成 */
		// テクスチャデータ取り出し
		var textureFiles = modelSetting.getTextureFiles();
		// Textures come from one source: a non-null s_textures list wins and the plain list is
		// ignored. Each result is added even when a load returns null, so list positions match
		// path positions.
		string[] s_textures = textureFiles["s_textures"];
		string[] textures = textureFiles["textures"];
		List<Texture2D> _textures = new List<Texture2D>();
		// アセットバンドルあり
		if(s_textures != null){
			for(int i = 0; i < s_textures.Length; i++){
				Texture2D ta = assetBundle.Load(s_textures[i], typeof(Texture2D)) as Texture2D;
				_textures.Add(ta);
			}
		}else{
			for(int i = 0; i < textures.Length; i++)
			{
				Texture2D ta =Resources.Load<Texture2D>(textures[i]);
				_textures.Add(ta);
			}
		}
		result.Textures = _textures;
		
		/* 物理演算タグの作成 */
		Dictionary<string, string> physicsFile = modelSetting.getPhysicsFile();
		string s_PhysicsPath = physicsFile["s_physics"];
		string physicsPath = physicsFile["physics"];
		// アセットバンドルあり
		TextAsset physicsText = null;
		if(s_PhysicsPath != null){
			physicsText = assetBundle.Load(s_PhysicsPath, typeof(TextAsset)) as TextAsset; 
		}else{
			physicsText = FileUtil.ReadTextAsset(physicsPath); 
		}
		result.Physics = convertPhysics(physicsText);

		/* ポーズ定義（パーツの表示非表示）関連の情報 */
		Dictionary<string, string> poseFile = modelSetting.getPoseFile();
		string s_posePath = poseFile["s_pose"];
		string posePath = poseFile["pose"];
		// アセットバンドルあり
		TextAsset poseText = null;
		if(s_posePath != null){
			poseText = assetBundle.Load(s_posePath, typeof(TextAsset)) as TextAsset; 
		}else{
			poseText = FileUtil.ReadTextAsset(posePath); 
		}
		result.Pose = convertPose(poseText);

		/* Expressionの作成 */
		string[] expressionNames = modelSetting.getExpressionNames();
		// Expressions are always read through FileUtil, with or without a bundle. Names and files
		// are paired by index, so the names array needs at least as many entries as the files
		// array.
		string[] expressionFiles = modelSetting.getExpressionFiles();
		Dictionary<string ,AMotion> expressions = new Dictionary<string, AMotion>();
		for(int i = 0; i < expressionFiles.Length; i++)
		{
			TextAsset expText = FileUtil.ReadTextAsset(expressionFiles[i]);
			expressions.Add(expressionNames[i], convertExpressionMotion(expText)); 
		}
		result.Expressions = expressions;
		
		/* レイアウト情報 */
		Dictionary<string, float> layout = new Dictionary<string,float>();
		// getLayout fills the dictionary passed in, and that same object becomes Layout.
		modelSetting.getLayout(layout);
		result.Layout = layout;
		
		/* 当たり判定の設定 */
		Dictionary<string, string> hitAreaDefs = new Dictionary<string, string> ();
		// Hit-area IDs are keys, so a repeated ID makes Add throw ArgumentException; init params
		// and part visibilities below follow the same rule.
		int num = modelSetting.getHitAreasNum();
		for (int i = 0; i < num; i++)
		{
			hitAreaDefs.Add(modelSetting.getHitAreaID(i), modelSetting.getHitAreaName(i));
		}
		result.HitArea = hitAreaDefs;
		
		/* 初期化用ファイル */
		Dictionary<string, float> initParams = new Dictionary<string, float>();
		int initParamNum = modelSetting.getInitParamNum();
		for (int i = 0; i < initParamNum; i++)
		{
			initParams.Add(modelSetting.getInitParamID(i), modelSetting.getInitParamValue(i));
		}
		result.InitParams = initParams;
		
		Dictionary<string, float> initPartsVisibles = new Dictionary<string, float>();
		int initPartsVisibleNum = modelSetting.getInitPartsVisibleNum();
		for (int i = 0; i < initPartsVisibleNum; i++)
		{
			initPartsVisibles.Add(modelSetting.getInitPartsVisibleID(i), modelSetting.getInitPartsVisibleValue(i));
		}
		result.InitPartsVisibles = initPartsVisibles;
		
		/* サウンド音声 */
		Dictionary<string, AudioClip> sounds = new Dictionary<string, AudioClip> ();
		// Unlike model, physics and pose, sounds from both sources are loaded and merged into one
		// map keyed by sound name, and a name present in both throws on Add.
		string[] s_soundNames = modelSetting.getSoundNames()["s_sounds"];
		string[] soundNames = modelSetting.getSoundNames()["sounds"];
		string[] s_soundFiles = modelSetting.getSoundFiles()["s_sounds"];
		string[] soundFiles = modelSetting.getSoundFiles()["sounds"];
		// アセットバンドルを使用している場合
		if(s_soundNames != null){
			for(int i = 0; i < s_soundNames.Length; i++)
			{
				AudioClip ac = assetBundle.Load(s_soundFiles[i], typeof(AudioClip)) as AudioClip; 
				sounds.Add(s_soundNames[i], ac);
			}
		}
		if( soundNames != null){
			for(int i = 0; i < soundNames.Length; i++)
			{
				AudioClip ac = Resources.Load<AudioClip>(soundFiles[i]); 
				sounds.Add(soundNames[i], ac);
			}
		}

		/* モーションファイルの作成 */
		Dictionary<string, TextAsset> motionFilesDic = new Dictionary<string, TextAsset>();
		// Motion text is gathered the same way into motionFilesDic, keyed by motion name, before
		// any group is built.
		string[] s_motionNames = modelSetting.getMotionNames()["s_motionfiles"];
		string[] motionNames = modelSetting.getMotionNames()["motionfiles"];
		string[] s_motionFiles = modelSetting.getMotionFiles()["s_motionfiles"];
		string[] motionFiles = modelSetting.getMotionFiles()["motionfiles"];
		// アセットバンドルを使用している場合
		if(s_motionNames != null){
			for(int i = 0; i < s_motionNames.Length; i++)
			{
				TextAsset text = assetBundle.Load(s_motionFiles[i], typeof(TextAsset)) as TextAsset;   
				motionFilesDic.Add(s_motionNames[i], text);
			}
		}
		if (motionNames != null) {
			for(int i = 0; i < motionNames.Length; i++)
			{
				TextAsset text = FileUtil.ReadTextAsset(motionFiles[i]);
				motionFilesDic.Add(motionNames[i], text);
			}
		}
		Dictionary<string ,List<L2DMotion>> motions = new Dictionary<string, List<L2DMotion>>();
		var motionGroupNames = modelSetting.getMotionGroupNames();
		foreach (var motionName in motionGroupNames) {
			var motionFileList = modelSetting.getMotionFiles(motionName);
			var list = new List<L2DMotion>();
			for(int i = 0; i < motionFileList.Length; i++)
			{
				// Each entry of a group's file list is used as a key here, so it must equal a name
				// from getMotionNames. Likewise, a non-null sound path must be one of the sound
				// names collected above.
				var text = motionFilesDic[motionFileList[i]]; 
				AudioClip ac = null;
				string soundPath = modelSetting.getMotionSound(motionName, i);
				LogUtil.DebugLog("motionname : " + motionName + " / soundpath : " + soundPath);
				if(soundPath != null){
					ac = sounds[soundPath];
				}
				// The motion is named by its file-list entry and gets the fades for this group and
				// index, plus a voice clip that is null when none is set.
				list.Add(convertMotion(motionFileList[i], text, 
				                       modelSetting.getMotionFadeIn(motionName, i), 
				                       modelSetting.getMotionFadeOut(motionName, i), ac));
			}
			motions.Add(motionName, list);
		}
		result.Motions = motions;
				
		// テキストデータ開放
		if (assetBundle) {
			assetBundle.Unload(false);
		}

		return result;
	}
	
	// .mocを解析してModelを作成
	static Live2DModelUnity convertLive2DModel (TextAsset text) {
		return Live2DModelUnity.loadModel(text.bytes);
	}
	
	// .physics.json -> Physicsクラス
	static L2DPhysics convertPhysics (TextAsset text)
	{
		// The bytes are decoded as UTF-8 and passed to the parser as a char array; convertPose
		// does the same.
		char[] chData = Encoding.GetEncoding ("UTF-8").GetString (text.bytes).ToCharArray ();
		L2DPhysics physics = L2DPhysics.load(chData);
		return physics;
	}
	
	// .pose.json -> Poseクラス
	static L2DPose convertPose (TextAsset text)
	{
		char[] chData = Encoding.GetEncoding ("UTF-8").GetString (text.bytes).ToCharArray ();
		L2DPose pose = L2DPose.load(chData);		
		return pose;
	}
	
	// .mtn.txt -> Motionクラス
	static L2DMotion convertMotion (string name, TextAsset text, int fadeIn, int fadeOut, AudioClip acVoice)
	{
		var bytes = text.bytes;
		var ml = Live2DMotion.loadMotion(bytes);
		var motion = new L2DMotion (name, ml, fadeIn, fadeOut, acVoice);
		return motion;
	}
	
	// expressionの作成
	static L2DExpressionMotion convertExpressionMotion (TextAsset text)
	{
		L2DExpressionMotion exp = L2DExpressionMotion.loadJson(text);
		return exp;
	}
}
}
