/*
 * Tests that a TileMap built from TMX text, in a freshly reset engine host, places tile prefabs,
 * merges tiles into box colliders, and gathers object-layer entries by type with their properties.
 * Every test calls Map() first: it resets the host, registers the layer, prefabs, material and
 * pool, then adds the TileMap and steps the engine once. The second test then checks that clearing
 * and deploying again returns pooled tiles to the pool and takes the same ones back.
 */
using System.Linq;
using Map2D;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class TileMapTests
	{
		/// <summary>
		/// Cell values are firstgid + tile id, so 3 is the Coin tile (id 2), 5 is the Water tile
		/// (id 4) and 6 is the trigger tile (id 5), while 0 leaves a cell empty. The object's gid 7
		/// is tile id 6, which has no properties and so no prefab. Data rows run from the top row
		/// down.
		/// </summary>
		public const string Tmx = @"<?xml version=""1.0""?>
<map width=""5"" height=""3"" tilewidth=""32"" tileheight=""32"">
 <properties><property name=""ambientLight"" value=""0.5""/><property name=""playerX"" value=""1""/></properties>
 <tileset firstgid=""1"" tilecount=""7"">
  <tile id=""0""><properties><property name=""prefab"" value=""Block""/><property name=""colliderLayerName"" value=""Ground""/></properties></tile>
  <tile id=""1""><properties><property name=""prefab"" value=""Block""/><property name=""colliderLayerName"" value=""Ground""/><property name=""colliderScaleY"" value=""0.5""/></properties></tile>
  <tile id=""2""><properties><property name=""prefab"" value=""Coin""/><property name=""pool"" value=""true""/></properties></tile>
  <tile id=""3""><properties><property name=""prefab"" value=""Block""/><property name=""colliderLayerName"" value=""Ground""/><property name=""colliderMaterial"" value=""Ice""/></properties></tile>
  <tile id=""4""><properties><property name=""prefab"" value=""Block""/><property name=""colliderLayerName"" value=""Water""/></properties></tile>
  <tile id=""5""><properties><property name=""prefab"" value=""Block""/><property name=""colliderLayerName"" value=""Ground""/><property name=""colliderIsTrigger"" value=""true""/></properties></tile>
 </tileset>
 <layer name=""ground""><data>3,3,0,1,6,
1,0,1,5,0,
1,1,2,1,4</data><object gid=""1"" name=""Ignored"" x=""0"" y=""32""/></layer>
 <objectgroup name=""objects"">
  <object gid=""7"" name=""Nothing"" x=""0"" y=""64""/>
  <object gid=""1"" name=""Switch"" type=""door"" x=""64"" y=""64""><properties><property name=""height"" value=""2""/></properties></object>
  <object gid=""1"" name=""Door"" type=""door"" x=""96"" y=""64""/>
 </objectgroup>
</map>";

		static TileMap Map()
		{
			Host.Reset();
			Engine.AddLayer("Ground", 8);
			Engine.Prefab("Tiles/Block", () => new GameObject("Block"));
			Engine.Prefab("Tiles/Coin", () => new GameObject("Coin"));
			Engine.RegisterResource("Tiles/Ice", new PhysicsMaterial2D());
			World.Build("ObjectPool", null, go => go.AddComponent<ObjectPool>());
			var map = World.Build("Stage", null, go => World.Add<TileMap>(go, ("tileXml", new TextAsset(Tmx)), ("tileFolder", "Tiles/"))).GetComponent<TileMap>();
			// Every assertion runs after this step, and the first test expects IsDeployed to be
			// true by then.
			Engine.Step(0.03f);
			return map;
		}

		static Transform Layer(TileMap map, string name) => map.transform.Find(name);

		[Fact]
		public void Deploy_PlacesTilesCollidersAndObjects()
		{
			// Held to the end of the test, so every property value below, such as colliderScaleY
			// "0.5", is read while CommaLocale is active.
			using var locale = new CommaLocale();
			var map = Map();
			Assert.True(map.IsDeployed);
			Assert.Equal("0.5", map.Properties["ambientLight"]);
			var ground = Layer(map, "ground");
			var blocks = ground.Cast<Transform>().Where(t => t.name == "Block(Clone)").Select(t => t.localPosition).ToList();
			// Bottom row (0) and the row above it; 20 units a tile, at the cell's centre.
			Assert.Contains(new Vector3(10, 10, 0), blocks);
			Assert.Contains(new Vector3(50, 30, 0), blocks);
			// Block tiles: five on the bottom row, three in the middle (the Water tile included)
			// and two on top, for 10.
			Assert.Equal(10, blocks.Count);
			Assert.Equal(2, ground.Cast<Transform>().Count(t => t.name == "Coin(Clone)"));

			var colliders = ground.Cast<Transform>().Where(t => t.name == "collider")
				.Select(t => (t.localPosition.x, t.localPosition.y, t.GetComponent<BoxCollider2D>())).ToList();
			// Bottom row: one run of two alike tiles, then a new box where the height and the
			// material differ; the row above has a gap, then another layer; the top row's trigger
			// tile ends its run.
			Assert.Equal(9, colliders.Count);
			var bottom = colliders.Where(c => c.y == 10).OrderBy(c => c.x).ToList();
			// Bottom row 1,1,2,1,4: columns 0 and 1 merge into one box 40 wide centred at 20.
			// Column 2 is half height, column 3 is plain and column 4 has the Ice material, so
			// each of these starts its own box at 50, 70 and 90.
			Assert.Equal(new[] { 20f, 50f, 70f, 90f }, bottom.Select(c => c.x));
			Assert.Equal(new Vector2(40, 20), bottom[0].Item3.size);
			Assert.Equal(10f, bottom[1].Item3.size.y);
			Assert.NotNull(bottom[3].Item3.sharedMaterial);
			// Layer 8 is the number given to "Ground" by Engine.AddLayer in Map().
			Assert.Equal(8, bottom[0].Item3.gameObject.layer);
			Assert.Equal(3, colliders.Count(c => c.y == 30));
			// Top row: the plain block in column 3, then column 4's trigger tile as a box of its
			// own.
			Assert.Equal(new[] { false, true }, colliders.Where(c => c.y == 50).OrderBy(c => c.x).Select(c => c.Item3.isTrigger));

			// Objects: named, grouped by type, with their properties; none from the tile layer. A tile
			// without a prefab places nothing, and the objects after it still come.
			Assert.Null(ground.Find("Ignored"));
			var door = map.GroupObjects["door"];
			Assert.Equal(new[] { "Switch", "Door" }, door.Select(d => d.name));
			var property = door[0].GetComponent<ObjectProperty>();
			Assert.Same(map, property.Parent);
			Assert.Equal("2", property.Dictionary["height"]);
			// x = 64 px is column 2 (64 / 32), whose centre is 2 * 20 + 10 = 50. y = 64 px puts
			// the object on the middle row, whose centre is 30.
			Assert.Equal(new Vector3(50, 30, 0), door[0].transform.localPosition);
		}

		[Fact]
		public void ClearAndDeployAgain_TakesPooledTilesBack()
		{
			var map = Map();
			var coins = Layer(map, "ground").Cast<Transform>().Where(t => t.name == "Coin(Clone)").Select(t => t.gameObject).ToList();
			map.ClearTiles();
			Engine.Step(0.03f);
			Assert.Null(Layer(map, "ground"));
			Assert.All(coins, c => Assert.False(c.activeSelf));
			Assert.Empty(map.GroupObjects);
			map.Deploy();
			var again = Layer(map, "ground").Cast<Transform>().Where(t => t.name == "Coin(Clone)").Select(t => t.gameObject).ToList();
			// The coins placed by the second deploy are the very objects deactivated by
			// ClearTiles, taken back from the pool.
			Assert.Equal(coins.ToHashSet(), again.ToHashSet());
			Assert.All(again, c => Assert.True(c.activeInHierarchy));
			map.Clear();
			Assert.False(map.IsLoadeded);
		}
	}
}
