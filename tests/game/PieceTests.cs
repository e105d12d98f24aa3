/*
 * Tests the stage pieces one at a time on stages 1 and 2: the ghost, balance, bound ball, cannon,
 * box, weight, ground sensor and ice, switch, warp and achievement stars. Each test finds a piece
 * by name, puts the player where needed, feeds contacts through Contact or SendMessage, and then
 * runs frames and checks positions, velocities or whether an object survived. Assert.False on a
 * GameObject relies on Unity's bool conversion, which is false once the object has been destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Map2D;
using UnityEngine;
using Xunit;
using static Tests.Battle;

namespace Tests
{
	public class PieceTests
	{
		[Fact]
		public void Ghost_AppearsChasesAndComesAgainAfterItsWait()
		{
			Start(1);
			var ghost = Find("Ghost(Clone)");
			// The ghost appears 13 units behind the player and, a second later, moves right after
			// it.
			Assert.Equal(Player.transform.position.x - 13f, ghost.transform.position.x, 3);
			Engine.Run(1f);
			Assert.True(ghost.rigidbody2D.velocity.x > 0f);
			Player.transform.position += new Vector3(20, 0, 0);
			Engine.Step(0.03f);
			Engine.Step(0.03f);
			// Left 20 units behind, the ghost is gone within two frames.
			Assert.False(ghost);
			// The ghost reappears between 4.5 and 5.1 seconds after it went.
			Engine.Run(4.5f);
			Assert.Null(Find("Ghost(Clone)"));
			Engine.Run(0.6f);
			Assert.NotNull(Find("Ghost(Clone)"));
		}

		[Fact]
		public void Balance_SinksUnderThePlayerAndLiftsItsPartner()
		{
			using var locale = new CommaLocale();
			Start(2);
			GameObject a = Find("BalanceA"), b = Find("BalanceB");
			float ya = a.transform.position.y, yb = b.transform.position.y;
			Player.transform.position = a.transform.position + new Vector3(0, 1, 0);
			// Thirty contacts with a step of 0.1 s each is 3 seconds on A. A sinks exactly 2 units
			// and B rises exactly 2.
			for (int i = 0; i < 30; i++) { Contact(Player.gameObject, a); Engine.Step(0.1f); }
			// Never lower than its height property (2) allows.
			Assert.Equal(ya - 2f, a.transform.position.y, 3);
			Assert.Equal(yb + 2f, b.transform.position.y, 3);
		}

		[Fact]
		public void BoundBall_LaunchesWhatFallsOnIt()
		{
			Start(2);
			var ball = Find("BoundBall");
			Player.rigidbody2D.velocity = new Vector2(0, -3);
			Contact(ball, Player.gameObject);
			Assert.Contains("Bound", ball.GetComponent<Animator>().triggers);
			// The launch shows two frames after the contact: a fall at −3 becomes 11.7 upward.
			Engine.Step(0.03f);
			Engine.Step(0.03f);
			Assert.Equal(11.7f, Player.rigidbody2D.velocity.y, 2);
			Player.rigidbody2D.velocity = new Vector2(0, -3);
			Contact(ball, Player.gameObject);
			// Held (high on the screen, where a touch is no jump): the long launch.
			Engine.SetTouch(true, 100, Screen.height * 0.9f);
			Engine.Run(0.1f);
			Assert.Equal(41f, Player.rigidbody2D.velocity.y, 2);
		}

		[Fact]
		public void Canon_ShootsBulletsThatExpire()
		{
			Start(2);
			// Counts live bullets by name. At 3.1 seconds, the shots fired at 0, 1.5 and 3 are
			// live.
			int Bullets() => Engine.Live().Count(g => g.name == "Bullet(Clone)");
			Assert.Equal(1, Bullets());
			Assert.Equal(-5f, Engine.Live().First(g => g.name == "Bullet(Clone)").rigidbody2D.velocity.x);
			Engine.Run(3.1f);
			Assert.Equal(3, Bullets());
			Engine.Run(7f);
			// Shots at 0, 1.5, 3, 6, 7.5 and 9 seconds; the first one's ten seconds are over.
			Assert.Equal(5, Bullets());
			// Shares the stage: the conveyer's arrow plays its "Conveyer" animation.
			Assert.Equal("Conveyer", Find("Conveyer").transform.Find("Arrow").GetComponent<Animator>().playing);
		}

		[Fact]
		public void FellingABox_BeatsAnEnemy()
		{
			Start(1);
			var enemy = Find("Enemy");
			// The box hits a part of the enemy: the whole enemy goes.
			var part = World.Obj("Part", enemy, "Enemy");
			part.AddComponent<BoxCollider2D>();
			Contact(Find("Box"), part);
			// 0.6 seconds after the box hits the part, the enemy that owns it is gone.
			Engine.Run(0.6f);
			Assert.False(enemy);
			// An enemy at the scene root is its own whole.
			var alone = World.Obj("Alone", null, "Enemy");
			alone.AddComponent<BoxCollider2D>();
			Contact(Find("Box"), alone);
			Engine.Run(0.6f);
			Assert.False(alone);
		}

		[Fact]
		public void Weight_TakesItsGravityAndDrags()
		{
			using var locale = new CommaLocale();
			Start(2);
			var weight = Find("Weight");
			var body = weight.rigidbody2D;
			Assert.Equal(1f, body.gravityScale);
			Assert.False(weight.GetComponent<Collider2D>().isTrigger);
			Assert.True(weight.transform.Find("Basement").GetComponent<Collider2D>().enabled);
			body.velocity = new Vector2(2, -1);
			Engine.Step(0.1f);
			// Double linear drag (1 on positive, 2 on negative velocity), then linear drag 0.5 on x.
			Assert.Equal(1.8f - 0.1f * 0.5f * 1.8f, body.velocity.x, 3);
			Assert.Equal(-1f + 0.1f * 2f, body.velocity.y, 3);
		}

		[Fact]
		public void GroundSensorAndIce()
		{
			Start(2);
			var sensor = Player.GetComponentInChildren<GroundSensor>();
			// At the start the player stands on plain ground. The sensor answers at once to a
			// moved player, with no frame run in between.
			Assert.True(sensor.IsColliding());
			Assert.False(sensor.IsOnIce());
			var ice = Find("Ice");
			Player.transform.position = ice.transform.position + new Vector3(0, 1, 0);
			Assert.True(sensor.IsOnIce());
			Player.transform.position = new Vector3(20.5f, 5f, 0);
			Assert.False(sensor.IsColliding());
			Contact(Player.gameObject, ice);
			Engine.Step(0.5f);
			ice.SendMessage("OnCollisionStay2D", new Collision2D(Player.collider2D));
			// Ridden for a frame and half a second of its one: from 1 toward 0.5.
			Assert.Equal(1f - 0.5f * (0.5f + 1f / 30f), ice.transform.localScale.x, 3);
			// Ridden again past its second, the ice is gone within 0.6 seconds.
			Engine.Step(0.6f);
			ice.SendMessage("OnCollisionStay2D", new Collision2D(Player.collider2D));
			Engine.Run(0.6f);
			Assert.False(ice);
		}

		[Fact]
		public void Switch_MovesAndRemovesItsBlocks()
		{
			using var locale = new CommaLocale();
			Start(2);
			var removable = Find("RemovableBlock");
			var sprite = Find("MovableBlock").transform.Find("Sprite");
			Contact("Switch", "Player(Clone)");
			Assert.Equal("on", Find("Switch").GetComponent<SpriteRenderer>().sprite.name);
			// Two units there and back, two seconds each way.
			Engine.Run(1f);
			// Within a second the removable block is gone and the movable one is about 1 unit
			// along its path. It is near 2 at 1.95 seconds and back near 1 at 2.95 seconds.
			Assert.False(removable);
			Assert.InRange(sprite.localPosition.x, 0.9f, 1.1f);
			Engine.Run(0.95f);
			Assert.InRange(sprite.localPosition.x, 1.9f, 2f);
			Engine.Run(1f);
			Assert.InRange(sprite.localPosition.x, 0.9f, 1.1f);
		}

		[Fact]
		public void Warp_SendsAnApproachingPlayerToItsPartner()
		{
			Start(2);
			GameObject warpIn = Find("WarpIn"), warpOut = Find("WarpOut");
			Player.transform.position = warpIn.transform.position - Vector3.right;
			// Standing left of the warp and moving left is not an approach, so it does not warp;
			// moving right toward it sends the player to the partner and stops it.
			Player.rigidbody2D.velocity = new Vector2(-3, 0);
			Contact(warpIn, Player.gameObject);
			Assert.NotEqual(warpOut.transform.position, Player.transform.position);
			Player.rigidbody2D.velocity = new Vector2(3, 0);
			Contact(warpIn, Player.gameObject);
			Assert.Equal(warpOut.transform.position, Player.transform.position);
			Assert.Equal(Vector2.zero, Player.rigidbody2D.velocity);
			// The partner does not send it straight back.
			Player.rigidbody2D.velocity = new Vector2(3, 0);
			Player.transform.position = warpOut.transform.position - Vector3.right;
			Contact(warpOut, Player.gameObject);
			Assert.NotEqual(warpIn.transform.position, Player.transform.position);
		}

		[Fact]
		public void AchievementItem_ShowsItIsDoneAlready()
		{
			// Battle.Start can't be used here: the achievements must change between loading the
			// main scene and switching to the stage.
			Battle.MainScene();
			((List<int>)GameData.Data.Instance.Get("achievements"))[0] = 1;
			GameKit.ServiceUtil.Service<GameKit.LocateService>().SwitchController("BattleController", new Parameter(1), r => { });
			Engine.Run(0.3f);
			// Bit 0 set (value 1) marks Star0 as finished, while Star1 keeps no sprite and reports
			// its Id as 1.
			Assert.Equal("finished", Find("Star0").GetComponent<SpriteRenderer>().sprite.name);
			Assert.Null(Find("Star1").GetComponent<SpriteRenderer>().sprite);
			Assert.Equal(1, Find("Star1").GetComponent<AchievementItemController>().Id);
		}
	}
}
