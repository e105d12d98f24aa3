using System.Collections.Generic;

namespace live2d
{
	/// <summary>
	/// What a model consists of: its files and their settings. The "s_" entries name the same
	/// things inside an asset bundle; an entry that is not there reads as null (or none).
	/// </summary>
	public interface ModelSetting
	{
		Dictionary<string, string> getAssetBundleURL();
		Dictionary<string, string> getModelFile();
		float getScale();
		Dictionary<string, string[]> getTextureFiles();
		Dictionary<string, string> getPhysicsFile();
		Dictionary<string, string> getPoseFile();
		string[] getExpressionNames();
		string[] getExpressionFiles();
		void getLayout(Dictionary<string, float> layout);
		int getHitAreasNum();
		string getHitAreaID(int index);
		string getHitAreaName(int index);
		int getInitParamNum();
		string getInitParamID(int index);
		float getInitParamValue(int index);
		int getInitPartsVisibleNum();
		string getInitPartsVisibleID(int index);
		float getInitPartsVisibleValue(int index);
		Dictionary<string, string[]> getSoundNames();
		Dictionary<string, string[]> getSoundFiles();
		Dictionary<string, string[]> getMotionNames();
		Dictionary<string, string[]> getMotionFiles();
		string[] getMotionGroupNames();
		string[] getMotionFiles(string groupName);
		string getMotionSound(string groupName, int index);
		int getMotionFadeIn(string groupName, int index);
		int getMotionFadeOut(string groupName, int index);
	}
}
