/*
 * Tests the player's moves on stages 1 and 2: running, tap and held jumps, double jump, growing,
 * carrying and throwing a box, the balloon, the conveyer and the ghost items. Touches go in
 * through Tap or Engine.SetTouch, and items through Contact or a directly sent OnTriggerEnter2D.
 * Land resets the player on the ground between jumps, so each jump starts from rest.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Battle;

namespace Tests
{
	public class PlayerTests
	{
		static Rigidbody2D Body => Player.rigidbody2D;

		[Fact]
		public void RunsUpToItsTopSpeed_TapJumps_HoldJumpsHigher()
		{
			Start(1);
			Engine.Run(2f);
			// After two seconds the player runs at its top speed of 6.
			Assert.Equal(6f, Body.velocity.x, 3);
			Tap();
			// A tap jump gives 24 upward and spawns one effect at the player's position.
			Assert.Equal(24f, Body.velocity.y, 3);
			Assert.Equal(1, Engine.Live().Count(g => g.name == "Effect(Clone)" && g.transform.position.Equals(Player.transform.position)));
			Land();
			Engine.SetTouch(true, 100, 100);
			// Holding the touch for 0.3 seconds lifts the player above 25.
			Engine.Run(0.3f);
			Engine.SetTouch(false, 100, 100);
			Assert.True(Body.velocity.y > 25f);
			// A tap high on the screen is not a jump.
			Land();
			Engine.SetTouch(true, 100, Screen.height * 0.9f);
			Engine.Step(0.03f);
			Assert.Equal(0f, Body.velocity.y);
		}

		[Fact]
		public void DoubleJump_OnlyAfterItsItem_AndOnlyOnce()
		{
			Start(1);
			Tap();
			Tap();
			// Without the item, the second tap in the air does not give the double jump's 20.
			Assert.Equal(24f, Body.velocity.y, 3);
			Land();
			Contact("Player(Clone)", "DoubleJumpItem");
			Assert.True(Player.transform.Find("Sprite/DoubleJump").gameObject.activeSelf);
			Tap();
			Tap();
			// With the item, the second tap is the double jump at 20. A third tap leaves a set 5
			// unchanged, so it works only once.
			Assert.Equal(20f, Body.velocity.y, 3);
			Body.velocity = new Vector2(0, 5);
			Tap();
			Assert.Equal(5f, Body.velocity.y, 3);
		}

		[Fact]
		public void Grow_BreaksBlocksAndBeatsEnemies_ThenEnds()
		{
			Start(1);
			var block = Find("BreakableBlock");
			Contact(Player.gameObject, block);
			Engine.Run(1f);
			// Before the grow item, contact does not break the block.
			Assert.True(block);
			Contact("Player(Clone)", "GrowItem");
			Engine.Step(0.03f);
			Assert.True(Player.isGrowing());
			Assert.True(Player.GetComponentInChildren<Animator>().GetBool("Grow"));
			Contact(Player.gameObject, block);
			Contact("Player(Clone)", "Enemy");
			Engine.Run(1f);
			Assert.False(block);
			Assert.Null(Find("Enemy"));
			// While grown, touching the enemy beats it instead of ending the game.
			Assert.Equal(BattleController.StateType.Play, Game.State);
			Engine.Run(4.5f);
			// Growing is over within about 5.5 seconds of the item.
			Assert.False(Player.isGrowing());
		}

		[Fact]
		public void CarryAndThrow()
		{
			Start(1);
			var box = Find("Box");
			box.transform.position = Player.transform.position + new Vector3(0, 1, 0);
			Contact(Player.gameObject, box);
			Engine.Run(1.1f);
			Assert.False(box);
			var carried = Player.transform.Find("BoxCarried(Clone)");
			// After 1.1 seconds the box is carried 4.5 units above the player. A tap throws it
			// into the stage at 40 upward, and the carried copy goes.
			Assert.Equal(new Vector3(0, 4.5f, 0), carried.localPosition);
			Assert.Contains("Lift", Player.GetComponentInChildren<Animator>().triggers);
			Tap();
			var thrown = Game.Stage.transform.Find("Box(Clone)");
			Assert.Equal(40f, thrown.GetComponent<Rigidbody2D>().velocity.y, 3);
			Assert.False(carried);
		}

		[Fact]
		public void Balloon_LiftsThenPops()
		{
			Start(2);
			Contact("Player(Clone)", "Balloon");
			Engine.Step(0.03f);
			float vy = Body.velocity.y;
			Engine.Run(1f);
			// A second of the balloon adds more than 9 to the upward speed. About 4 seconds after
			// it was taken the balloon is gone, and the speed then stays the same for a second.
			Assert.True(Body.velocity.y > vy + 9f);
			Engine.Run(3.1f);
			Assert.Null(Player.transform.Find("BalloonCarried(Clone)"));
			vy = Body.velocity.y;
			Engine.Run(1f);
			Assert.Equal(vy, Body.velocity.y, 3);
		}

		[Fact]
		public void Conveyer_CarriesThePlayer()
		{
			Start(2);
			Player.transform.position = new Vector3(4.5f, 3.5f, 0);
			Engine.Run(0.2f);
			// Carried 0.4 units in 0.2 seconds.
			Assert.Equal(4.9f, Player.transform.position.x, 2);
			// Off the conveyer's end, it carries no more.
			Engine.Run(1f);
			Assert.Equal(5.03f, Player.transform.position.x, 2);
		}

		[Fact]
		public void GhostItems_CallAndStopTheGhost()
		{
			Start(2);
			Assert.False(Game.GhostIsAppearable);
			Contact("Player(Clone)", "CreateGhostItem");
			Assert.NotNull(Find("Ghost(Clone)"));
			// Reset so that the next check shows the enable item's effect alone.
			Game.GhostIsAppearable = false;
			Player.gameObject.SendMessage("OnTriggerEnter2D", Item("EnableGhostItem"));
			Assert.True(Game.GhostIsAppearable);
			Player.gameObject.SendMessage("OnTriggerEnter2D", Item("DisableGhostItem"));
			Assert.False(Game.GhostIsAppearable);
		}

		/// <summary>
		/// Builds a bare tagged object on the Item layer, so the player's trigger handler can be
		/// sent it without placing it in the stage.
		/// </summary>
		static Collider2D Item(string tag)
		{
			var go = new GameObject(tag) { layer = LayerMask.NameToLayer("Item"), tag = tag };
			return go.AddComponent<BoxCollider2D>();
		}
	}
}
