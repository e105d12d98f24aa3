/*
 * Checks what the battle looks like rather than its rules: the camera following the player, the
 * background's parallax, the clouds, the linked camera, the stage's sky sprite and the dashboard
 * buttons. Each test starts a stage, looks up objects by their paths under BattleController/Root
 * or the UI root, and compares positions, sprites, colors or enabled flags, sometimes after
 * running frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Battle;

namespace Tests
{
	public class LookTests
	{
		[Fact]
		public void Camera_FollowsThePlayerAndTheBackgroundItsClouds()
		{
			Start(1);
			var camera = Find("BattleController/Root/MainCamera").transform;
			// The camera sits 4 units ahead of the player. After the 10-unit jump it is checked
			// only to one decimal place, after two seconds of frames.
			Assert.Equal(Player.transform.position.x + 4f, camera.position.x, 3);
			Player.transform.position += new Vector3(10, 0, 0);
			Engine.Run(2f);
			Assert.Equal(Player.transform.position.x + 4f, camera.position.x, 1);
			var background = Find("BattleController/Root/Background").transform;
			// The background moves at half the camera's speed: with the camera at x = 16, the
			// background's local x is 8.
			Assert.Equal(camera.position.x * 0.5f, background.localPosition.x, 3);
			var clouds = Find("BattleController/Root/Clouds").transform;
			Assert.True(clouds.childCount >= 2);
			Assert.Equal(LayerMask.NameToLayer("Background"), clouds.GetChild(0).gameObject.layer);
			Game.RequestHome();
			Engine.Run(1f);
			// Going home removes every cloud.
			Assert.Equal(0, clouds.childCount);
		}

		[Fact]
		public void LinkedCamera_FollowsItsLink()
		{
			Start(1);
			var link = Find("BattleController/Root/CameraLink").GetComponent<LinkCamera>();
			link.enabled = false;
			// GameObject.Find only finds active objects, so disabling the link leaves the
			// Background unfindable, and enabling it makes the Background findable again.
			Assert.Null(Find("BattleController/Root/Background"));
			link.enabled = true;
			Assert.NotNull(Find("BattleController/Root/Background"));
		}

		[Fact]
		public void EnvironmentSprite_TakesTheStagesLook()
		{
			Start(2);
			var sprite = Find("BattleController/Root/Sky/Sprite").GetComponent<SpriteRenderer>();
			Assert.Equal("evening", sprite.sprite.name);
			// The sky sprite takes the stage's environment name and its background color.
			Assert.Equal(Game.BackgroundColor.ToString(), sprite.color.ToString());
		}

		[Fact]
		public void Dashboard_RecordButtonAndCentredButtons()
		{
			Start(1);
			var record = UI.Find("Dashboard/RecordButton").GetComponent<UIButtonAnimation>();
			// While recording, the record button is disabled and drawn gray.
			Assert.False(record.isEnabled);
			Assert.Equal(Color.gray.ToString(), record.disabledColor.ToString());
			Contact("Player(Clone)", "Goal");
			// The clear jingle ends after its second: the recording stops and the button is back.
			Engine.Run(1.2f);
			Assert.False(Everyplay.IsRecording());
			Assert.True(record.isEnabled);
			var xs = UI.Find("View/Clear").GetComponentsInChildren<UIButtonAnimation>().Select(b => b.transform.position.x).ToList();
			// The buttons are centred: the outermost x values cancel out, for example −2 and 2.
			Assert.Equal(0f, xs.Max() + xs.Min(), 3);
			// The view's buttons go off while it leaves, and on again when it is hidden.
			Engine.Click("BattleController/Root/UIRoot/View/Clear", "OnTapRetry");
			Assert.False(UI.Find("View/Clear/Retry").GetComponent<UIButtonAnimation>().isEnabled);
			Engine.Run(0.6f);
			Assert.False(Shown("Clear"));
			Assert.True(UI.Find("View/Clear/Retry").GetComponent<UIButtonAnimation>().isEnabled);
			UI.Find("View/Pause").gameObject.SetActive(true);
			UI.Find("Dashboard").gameObject.SetActive(false);
			// Turning the dashboard off also leaves the Pause view inactive, even though it was
			// just set active.
			Assert.False(Shown("Pause"));
		}
	}
}
