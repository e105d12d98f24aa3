using UnityEngine;
using System.Collections.Generic;
using GameKit;

public class BattleController : GameKit.Controller
{

		[SerializeField]
		private bool DebugMode;

		[SerializeField]
		int stageId;
		
		[SerializeField]
		GameObject playerPrefab;

		[SerializeField]
		GameObject ghostPrefab;

		[SerializeField]
		GameObject rootView;

		public enum StateType
		{
				Prepare,
				Play,
				GameOver,
				Clear,
				Pause,
		};

		public StateType State {
			get;
			private set;
		}

		
		public static BattleController Instance {
				get;
				private set;
		}

		protected void Awake ()
		{
				Instance = this;
				Score = new Score ();
				base.Awake ();
		}
		
		float timeLimit = 60.0f;
		UISpriteNumber mScoreNumber;
		UISpriteNumber mTimeNumber;
		GameObject mStageObject;
		GameObject mGhostObject;
		GameObject mPlayerObject;
		float mGhostAppearTimeCount;
		public bool GhostIsAppearable { get; set; }

		public Score Score {
				get;
				private set;
		}

		public string Environment {
				get;
				private set;
		}
		
		public Color BackgroundColor {
				get;
				private set;
		}

		public GameObject Stage {
				get {
						return mStageObject;
				}
				set {
						mStageObject = value;
				}
		}
		
		protected void Update ()
		{
				base.Update ();
				if (State == StateType.Play) {
						Score.DecreaseTime (Time.deltaTime);
						if (Score.RemainTime <= 0) {
								RequestGameOver ();
						}
						
						if (mGhostObject == null || !mGhostObject.activeInHierarchy) {
								mGhostAppearTimeCount -= Time.deltaTime;
								if (mGhostAppearTimeCount <= 0 && GhostIsAppearable) {
										TryCreateGhost ();
								}
						}
				} else {
						Score.Enable = false;
				}
		}

		void OnDestroy ()
		{
				if (Instance == this) {
						Instance = null;
				}
		}

		public override void OnLSWillResume (object parameterObject, System.Action<bool> completion)
		{
				State = StateType.Prepare;
				
				if (parameterObject != null) {
						Debug.Log (parameterObject);
						stageId = ((Parameter)parameterObject).stage;
				}
			GameObject stagePrefab = Resources.Load<GameObject> ("Battle/Prefabs/Stage" + stageId.ToString ());
				mStageObject = GameObjectUtil.CreateGameObject (stagePrefab, rootView);
				//shut off stage for avoid missing BackgroundColor
				mStageObject.SetActive (false);
				Map2D.TileMap _map = mStageObject.GetComponent<Map2D.TileMap> ();
				_map.Load ();
				
				//ambientLight
				var ambientLightNum = float.Parse (_map.Properties ["ambientLight"], System.Globalization.CultureInfo.InvariantCulture);
				RenderSettings.ambientLight = new Color (ambientLightNum, ambientLightNum, ambientLightNum);
				
				if (_map.Properties.ContainsKey ("environment")) {
						Environment = _map.Properties ["environment"];
				} else {
						Environment = "daytime";
				}
				
				if (_map.Properties.ContainsKey ("backgroundColor")) {
						BackgroundColor = HexConverter.HexToColor (_map.Properties ["backgroundColor"]);
				} else {
						BackgroundColor = Color.white;
				}
				
				if (_map.Properties.ContainsKey ("ghostIsAppearable")) {
						GhostIsAppearable = bool.Parse (_map.Properties ["ghostIsAppearable"]);
				} else {
						GhostIsAppearable = true;
				}

				mGhostObject = null;
				mGhostAppearTimeCount = 0;

				completion (true);
		}
	
	public override void OnLSResume ()
	{
		    Map2D.TileMap _map = mStageObject.GetComponent<Map2D.TileMap> ();
				var playerX = float.Parse (_map.Properties ["playerX"], System.Globalization.CultureInfo.InvariantCulture);
				var playerY = float.Parse (_map.Properties ["playerY"], System.Globalization.CultureInfo.InvariantCulture);
				
				Vector3 pos = mStageObject.GetComponent<Map2D.TileMap> ().TileToWorldMatrix ().MultiplyPoint3x4 (new Vector3 (playerX, playerY));
				
				mPlayerObject = GameObjectUtil.CreateGameObject (playerPrefab, rootView);
				mPlayerObject.transform.localPosition = pos;
				
		if (uiRoot == null) {
			var uiRootObj = (GameObject)Instantiate (Resources.Load<GameObject> ("Battle/Prefabs/UIRoot"));
			uiRootObj.transform.parent = rootView.transform;
			uiRootObj.name = "UIRoot";
			uiRoot = uiRootObj.GetComponent<UIRoot> ();
			
			mScoreNumber = uiRoot.transform.Find ("Dashboard/ScoreFrame/ScoreNumber").GetComponent<UISpriteNumber> ();
			mTimeNumber = uiRoot.transform.Find ("Dashboard/TimeFrame/TimeNumber").GetComponent<UISpriteNumber> ();
		}
				
		if (stageId != 1000) {
							List<int>  highscores = GameData.Data.Instance.Get ("highscores") as List<int>;
							List<int>  achievements = GameData.Data.Instance.Get ("achievements") as List<int>;
							
				this.Score.AttachScoreSprite (mScoreNumber);
				this.Score.AttachTimeSprite (mTimeNumber);
							this.Score.Reset (0, highscores [stageId - 1], timeLimit, achievements [stageId - 1]);
				
				this.Score.Enable = true;
		} else {
				uiRoot.transform.Find ("Dashboard/TimeFrame").gameObject.SetActive (false);
				uiRoot.transform.Find ("Dashboard/ScoreFrame").gameObject.SetActive (false);
				uiRoot.transform.Find ("Dashboard/Staffroll").gameObject.SetActive (true);
		}
				
				rootView.gameObject.SetActive (true);
				mStageObject.SetActive (true);
				
				MusicManager.Play ("Stage", true);
				
				//Everyplay
				if (EveryplayUtil.IsRecordingSupported ()) {
						Everyplay.StartRecording ();
				}
				
				State = StateType.Play;
				
				Wipe.WipeOut ();
		}
		
		public override void OnLSStop ()
		{
				Debug.Log ("OnLSStop");
				if (mStageObject != null) {
						mStageObject.GetComponent<Map2D.TileMap> ().Clear ();
				}
				Destroy (mPlayerObject);
				Destroy (mStageObject);
				Destroy (mGhostObject);
				var views = uiRoot.GetComponentsInChildren<BattleVIew> ();
				foreach (var view in views) {
						view.gameObject.SetActive (false);
				}
				rootView.gameObject.SetActive (false);
		}
		
		public override void OnLSDestroy ()
		{
				Debug.Log ("OnLSDestroy");
		}
		
		public override void OnPushBack ()
		{
				if (State == StateType.Play) {
						if (Everyplay.IsRecording ()) {
								Everyplay.PauseRecording ();
						}
						
						var view = PauseView.Find (uiRoot.transform);
						view.gameObject.SetActive (true);
						
						State = StateType.Pause;
				}
		}

		public void RequestGameOver ()
		{
				if (State == StateType.Play) {
						MusicManager.Play ("Gameover", false);
						
						Everyplay.SetMetadata ("stage", stageId);
						Everyplay.SetMetadata ("success", false);
						
						State = StateType.GameOver;
						Score.Enable = false;
						DelayTask.Request (() => {
								//Gameover Dialog
								var view = GameoverView.Find (uiRoot.transform);
								view.gameObject.SetActive (true);
						}, 1);
				}
		}

		public void RequestClear ()
		{
				if (State == StateType.Play) {
						State = StateType.Clear;
						Score.Enable = false;
						if (stageId == 1000) {
								//スタッフロール
								MusicManager.FadeOut ();
								var goalObj = GameObject.FindGameObjectWithTag ("Goal");
				GameObject staffrollCloudPrefab = Resources.Load<GameObject> ("Battle/Stage/StaffrollCloud");
								GameObject obj = (GameObject)Instantiate (staffrollCloudPrefab);
								obj.transform.position = goalObj.transform.position;
								iTween.ScaleTo (obj, iTween.Hash ("time", 2.0f, "scale", Vector3.one * 20.0f, "oncomplete", "OnFinishedStaffroll", "oncompletetarget", this.gameObject, "oncompleteparams", obj));
						} else {
								MusicManager.Play ("Clear", false);
								
								//Everyplay
								Everyplay.SetMetadata ("stage", stageId);
								Everyplay.SetMetadata ("success", true);
								
								List<int> highscores = GameData.Data.Instance.Get ("highscores") as List<int>;
								List<int> achievements = GameData.Data.Instance.Get ("achievements") as List<int>;
								int unlockedStage = GameData.Data.Instance.Get<int> ("unlockedStage");
								highscores [stageId - 1] = Score.GetResultHighscore ();
								achievements [stageId - 1] = Score.GetAchievement ();
								GameData.Data.Instance.Set ("highscores", highscores);
								GameData.Data.Instance.Set ("achievements", achievements);
								if (unlockedStage == stageId && stageId < GameData.Data.StageCount) {
										GameData.Data.Instance.Set ("unlockedStage", ++unlockedStage);
								}
								GameData.Data.Instance.Save ();

	#if UNITY_IOS && !UNITY_EDITOR
								Game.Create ();

								Game.Instance.UpdateGameSocial (highscores, achievements);
	#endif

								DelayTask.Request (() => {
										//Clear Dialog
										var view = ClearView.Find (uiRoot.transform);
										view.gameObject.SetActive (true);
										
								}, 1);
						}
				}
		}

		private void OnFinishedStaffroll (GameObject cloud)
		{

				uiRoot.transform.Find ("Dashboard/TimeFrame").gameObject.SetActive (true);
				uiRoot.transform.Find ("Dashboard/ScoreFrame").gameObject.SetActive (true);
				uiRoot.transform.Find ("Dashboard/Staffroll").gameObject.SetActive (false);

				Destroy (cloud, 2.0f);
				ServiceUtil.Service<GameKit.LocateService> ().SwitchController ("SplashController", null, (_result) => {
				});
		}

		public void RequestHome ()
		{
				Everyplay.StopRecording ();
				Wipe.WipeIn (() => {
			ServiceUtil.Service<GameKit.LocateService>().SwitchController("TitleController",new Parameter(stageId),(_result)=>{
				});
						gameObject.SetActive (false);
				});
		}
		
		public void RequestRetry ()
		{
				Everyplay.StopRecording ();
				Wipe.WipeIn (() => {
			Restart ();
				});
		}

		public void RequestNext ()
		{
				Everyplay.StopRecording ();
				if (stageId != GameData.Data.StageCount) {
						++stageId;
				} else {
						stageId = 1000;
				}
		Restart ();
		}
		
		public void RequestPostVideo ()
		{
				Everyplay.StopRecording ();
				Everyplay.PlayLastRecording ();
		}
		
		public void TryCreateGhost ()
		{
				
				if (mGhostObject == null || !mGhostObject.activeInHierarchy) {
						mGhostAppearTimeCount = 5;
			
						mGhostObject = GameObjectUtil.CreateGameObject (ghostPrefab, rootView);
						mGhostObject.transform.position = new Vector3 (PlayerController.Instance.transform.position.x - 13.0f, mStageObject.GetComponent<Map2D.TileMap> ().Height () / 2.0f);
				}
		}
		
		public bool IsDebugging ()
		{
				return false;
		}
		
		public void Unpause ()
		{
				if (State == StateType.Pause) {
						State = StateType.Play;
						// Update turned the score off while paused: the staff roll alone keeps none.
						Score.Enable = stageId != 1000;
						
						if (Everyplay.IsPaused ()) {
								Everyplay.ResumeRecording ();
						}
				}
		}
		
		//アプリ復帰時ポーズ
		void OnApplicationPause (bool pauseStatus)
		{
				OnPushBack ();
		}
}
