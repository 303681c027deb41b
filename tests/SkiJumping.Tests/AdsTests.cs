/*
 * Tests for ad slots and jump telemetry, each running inside its own TestGame. For the ad tests,
 * helpers build a quad mesh, put it in an AdSlot on a game object that is set up while inactive,
 * and aim a main camera. The private instance list is read by reflection, and the tests check
 * after some frames where corners land, how viewing time is graded by visible share, and when
 * out-of-view instances park. The telemetry tests put jumps into the live data store, enter and
 * leave a race to send them, and inspect the stub server's uploads, the saved profile file and
 * per-profile stores. The asset-loader test swaps the static Engine.AssetLoader and restores it in
 * a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using App.Ads;
using UnityEngine;
using Xunit;

namespace SkiJumping.Tests
{
public class AdsTests
{
	/// <summary>
	/// Looked up through State on every use rather than held in a field.
	/// </summary>
	private static Telemetry Telemetry
	{
		get { return State.GetState<Telemetry>(); }
	}

	/// <summary>A mesh of quads (size 2, in the XY plane, facing -z); quad i sits at positions[i] and spans UV tile tiles[i].</summary>
	private static Mesh Quads(Vector3[] positions, Vector2[] tiles)
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> triangles = new List<int>();
		for (int i = 0; i < positions.Length; i++)
		{
			// Index of this quad's first vertex, so its triangles point at its own four vertices;
			// the second quad gets n = 4 and triangles 4,5,6 and 4,6,7.
			int n = vertices.Count;
			// Corners go counter-clockwise in the XY plane, and the same unit offsets serve as
			// both the vertex shape and the UV offset.
			foreach (Vector2 c in new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) })
			{
				// Scaling by 2 makes each quad 2 units wide, so one UV unit spans 2 world units.
				vertices.Add(positions[i] + new Vector3(c.x * 2f, c.y * 2f, 0f));
				// A tile of (1,0) gives UVs from (1,0) to (2,1), which puts the quad in a
				// different UV tile from tile (0,0).
				uv.Add(tiles[i] + c);
			}
			// Two triangles, (0,1,2) and (0,2,3) relative to n, cover the quad.
			triangles.AddRange(new[] { n, n + 1, n + 2, n, n + 2, n + 3 });
		}
		return new Mesh { vertices = vertices.ToArray(), uv = uv.ToArray(), triangles = triangles.ToArray() };
	}

	private static AdGroup Group(int id, float uv0 = 0f, float uv1 = 1f)
	{
		// The ad rectangle is a UV square from (uv0,uv0) to (uv1,uv1); the defaults cover the
		// whole unit tile.
		return new AdGroup { Id = id, AdrectUv0 = new Vector2(uv0, uv0), AdrectUv1 = new Vector2(uv1, uv1) };
	}

	/// <summary>A slot as a scene holds it: set up inactive, then woken.</summary>
	private static AdSlot Slot(AdGroup group, Mesh mesh, Vector3 position, Quaternion rotation)
	{
		GameObject go = new GameObject("Ad" + group.Id);
		go.SetActive(false);
		go.transform.position = position;
		go.transform.rotation = rotation;
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material("");
		AdSlot slot = go.AddComponent<AdSlot>();
		// AdGroup and Id are set before SetActive(true) below, so both are in place when the slot
		// is woken.
		slot.AdGroup = group;
		slot.Id = group.Id;
		go.SetActive(true);
		return slot;
	}

	private static AdSlot Slot(AdGroup group, Vector3 position)
	{
		// One quad at the mesh origin, in UV tile 0.
		return Slot(group, Quads(new[] { Vector3.zero }, new[] { Vector2.zero }), position, Quaternion.identity);
	}

	private static Camera MainCamera(Vector3 position, Vector3 forward)
	{
		// The MainCamera tag is the one Unity's Camera.main looks for.
		GameObject go = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
		Place(go.camera, position, forward);
		return go.camera;
	}

	private static void Place(Camera camera, Vector3 position, Vector3 forward)
	{
		camera.transform.position = position;
		// LookRotation turns the camera so that its forward axis points along the given direction.
		camera.transform.rotation = Quaternion.LookRotation(forward);
	}

	private static List<AdInstance> Instances(AdSlot slot)
	{
		// If mAdInstances is renamed, GetField returns null and GetValue throws a
		// NullReferenceException.
		return (List<AdInstance>)typeof(AdSlot).GetField("mAdInstances", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(slot);
	}

	private static void Near(Vector3 expected, Vector3 actual)
	{
		// Compares by distance, allowing up to 0.001 units in any direction.
		Assert.True((expected - actual).magnitude < 1e-3f, "expected " + expected + ", got " + actual);
	}

	private static float Seconds(AdSlot slot)
	{
		// Adds up the seconds recorded at every level of the ad built from the slot.
		return slot.BuildAd().Seconds.Sum();
	}

	private static void AddJump(int track)
	{
		// Only the track varies between calls; every other argument is fixed.
		Telemetry.GetDataStore().GetLiveData().AddJump(track, -1, 3, Magic.Game.Common.User.RaceType.TRAINING, 5000, 95, 1, 1, 0, 0, 95, 0);
	}

	/// <summary>Enters a training race and goes back to the menu from its start menu; leaving sends the stored data.</summary>
	private static void EnterAndLeaveARace(TestGame game)
	{
		game.EnterRace(Magic.Game.Common.User.RaceType.TRAINING);
		game.Click("Menu");
	}

	[Fact]
	public void SlotFindsTheFourWorldCornersOfEachAdRectangle()
	{
		using (TestGame game = new TestGame())
		{
			Mesh mesh = Quads(new[] { Vector3.zero, new Vector3(5f, 0f, 0f) }, new[] { Vector2.zero, new Vector2(1f, 0f) });
			// The slot sits at (10,1,20), turned 90 degrees about y, so world corners differ from
			// local ones and the transform into world space really gets tested.
			AdSlot slot = Slot(Group(1, 0.25f, 0.75f), mesh, new Vector3(10f, 1f, 20f), Quaternion.Euler(0f, 90f, 0f));
			MainCamera(Vector3.zero, Vector3.forward);
			game.Frames(2);

			// The two quads lie in UV tiles 0 and 1, so one instance is expected per tile.
			Assert.Equal(2, Instances(slot).Count);
			// The group covers UV 0.25 to 0.75, and at 2 units per UV unit that is local 0.5 to
			// 1.5 on both axes.
			float[][] corners = { new[] { 0.5f, 0.5f }, new[] { 1.5f, 0.5f }, new[] { 1.5f, 1.5f }, new[] { 0.5f, 1.5f } };
			for (int group = 0; group < 2; group++)
			{
				for (int i = 0; i < 4; i++)
				{
					// The second quad is 5 units along x, so its corners are the first quad's
					// corners shifted by 5; its tile offset of 1 in UV does not appear.
					Vector3 local = new Vector3(group * 5f + corners[i][0], corners[i][1], 0f);
					// AdRects keeps local corners, four per instance in corner order.
					Near(local, slot.AdRects[group * 4 + i]);
					// Corners keeps the same points in world space.
					Near(slot.transform.TransformPoint(local), Instances(slot)[group].Corners[i]);
				}
			}
		}
	}

	[Fact]
	public void VisibleGroupsAreGradedByShareAndFarInstancesParkUntilTheCameraNears()
	{
		using (TestGame game = new TestGame())
		{
			AdSlot big = Slot(Group(1), new Vector3(-2f, 0f, 10f));
			AdSlot small = Slot(Group(2), new Vector3(3f, 0f, 30f));
			Camera camera = MainCamera(Vector3.zero, Vector3.forward);
			game.Frames(30);

			// Both ads are the same 2x2 size, at distances 10 and 30 along the view, so their
			// projected areas differ by about (30/10)^2 = 9, which is more than the 5 asserted.
			Assert.True(big.VisibleArea > small.VisibleArea * 5f);
			AdData near = big.BuildAd(), far = small.BuildAd();
			// Seconds is indexed by level: the near ad is expected to collect time only at level
			// 4, and the far one only at level 0.
			Assert.True(near.Seconds[4] > 0f);
			Assert.Equal(0f, near.Seconds[1] + near.Seconds[2] + near.Seconds[3]);
			Assert.True(far.Seconds[0] > 0f);
			Assert.Equal(0f, far.Seconds[1] + far.Seconds[2] + far.Seconds[3] + far.Seconds[4]);

			// A thousand units back and looking away along -z, no slot is in view or close.
			Place(camera, new Vector3(0f, 0f, -1000f), -Vector3.forward);
			game.Frames(2);
			Assert.True(Instances(big)[0].Parked);
			// Time stops building up while the instance is parked, so 20 more frames leave the
			// total unchanged.
			float parked = Seconds(big);
			game.Frames(20);
			Assert.Equal(parked, Seconds(big));
			Assert.Equal(0f, big.VisibleArea);

			Place(camera, Vector3.zero, Vector3.forward);
			// Once the camera is back, the instance unparks and adds time again.
			game.Frames(12);
			Assert.False(Instances(big)[0].Parked);
			Assert.True(Seconds(big) > parked);
		}
	}

	[Fact]
	public void ALiveJumpAddsARecordAndItsReplayNone()
	{
		using (TestGame game = new TestGame())
		{
			game.EnterRace(Magic.Game.Common.User.RaceType.TRAINING);
			game.Click("Start");
			JumpRaceState race = State.GetState<JumpRaceState>();
			game.Jump();
			// Waits for the Replay button, with a limit of 3000.
			game.Until(() => game.Shows("Replay"), 3000);

			SkiJumperController jumper = race.GetActiveJumper();
			DigaJump jump = Telemetry.GetDataStore().GetLiveData().Jumps.Single();
			Assert.Equal(race.TrackId, jump.Track);
			Assert.Equal(Magic.Game.Common.User.RaceType.TRAINING, jump.RaceType);
			Assert.Equal(jumper.GetCurrentRound().TotalTime, jump.Time);
			// Integer division keeps whole metres only: a distance of 95.678 becomes 95678 / 1000
			// = 95.
			Assert.Equal((int)(jumper.JumpDistance * 1000f) / 1000, jump.Distance);
			Assert.Equal(jumper.AssistedJump ? 1 : 0, jump.AssistedJumps);

			game.Click("Replay");
			// Waits until the replayed jumper has reached LANDING or a later state, then runs 10
			// more frames; the store must still hold a single jump.
			game.Until(() => race.GetActiveJumper().IsReplayMode() && race.GetActiveJumper().CurrentState >= SkiJumperController.SkiJumperState.LANDING, 3000);
			game.Frames(10);
			Assert.Single(Telemetry.GetDataStore().GetLiveData().Jumps);
		}
	}

	[Fact]
	public void StoreFollowsTheProfileSurvivesARestartAndIsClearedByAGoodUpload()
	{
		string data;
		// The device id is read before either game starts; uploads from the default profile are
		// expected under this key.
		string device = B.DebugLog.GetDeviceId();
		using (TestGame game = new TestGame())
		{
			data = game.DataPath;
			AddJump(7);
			// Saved to the profile here so the second TestGame, started on the same data path,
			// reads the jump back.
			Telemetry.SaveToProfile();
		}
		using (TestGame game = new TestGame(data))
		{
			Assert.Single(Telemetry.GetDataStore().GetLiveData().Jumps);
			EnterAndLeaveARace(game);
			game.Until(() => Telemetry.GetDataStore().GetLiveData().Jumps.Count == 0, 3000);
			// Exactly one upload is expected for the device, with the track as text and no Player
			// element.
			XElement upload = game.Server.DigaUploads[device].Single();
			Assert.Equal("7", (string)upload.Element("Jumps").Element("item").Element("Track"));
			Assert.Null(upload.Element("Player"));
			Assert.Empty(Telemetry.GetDataStore().GetLiveData().Jumps);
			// The good upload also removes the jump from the saved user config.
			Assert.DoesNotContain("<Track>", File.ReadAllText(Path.Combine(data, "UserConfig.xml")));

			XmlProjectSectionApplication settings = ConfigApp.Get<XmlProjectSectionApplication>();
			settings.GsDeveloperMode = true;
			// Developer mode is switched off again in finally even if an assertion fails.
			try
			{
				AddJump(8);
				EnterAndLeaveARace(game);
				// In developer mode the store is expected to empty with no second upload, so the
				// server still holds only the earlier one.
				game.Frames(60);
				Assert.Single(game.Server.DigaUploads[device]);
				Assert.Empty(Telemetry.GetDataStore().GetLiveData().Jumps);
			}
			finally
			{
				settings.GsDeveloperMode = false;
			}
		}
	}

	[Fact]
	public void AdTexturesFollowTheAccountsEdition()
	{
		using (TestGame game = new TestGame())
		{
			System.Func<string, System.Type, Object> scenes = Engine.AssetLoader;
			// Paths starting with "Ads/" give a 2x2 texture named after the requested path; every
			// other path goes to the previous loader.
			Engine.AssetLoader = (path, type) => path.StartsWith("Ads/") ? new Texture2D(2, 2) { name = path } : scenes(path, type);
			try
			{
				AdGroup shown = Group(1);
				// Editions and Textures are paired by position.
				shown.Editions.AddRange(new[] { "Mobile", "Facebook" });
				shown.Textures.AddRange(new[] { "Ads/mobile.png", "Ads/facebook.png" });
				AdGroup other = Group(2);
				other.Editions.Add("Mobile");
				other.Textures.Add("Ads/mobile.png");
				AdSlot slot = Slot(shown, Vector3.zero), untouched = Slot(other, Vector3.zero);

				game.EnterRace(Magic.Game.Common.User.RaceType.TRAINING);
				// The expected name has no ".png", so the loader is expected to receive the path
				// without its extension.
				Assert.Equal("Ads/facebook", slot.gameObject.renderer.sharedMaterial.mainTexture.name);
				// The other group lists only "Mobile", and its slot is expected to get no texture.
				Assert.Null(untouched.gameObject.renderer.sharedMaterial.mainTexture);
			}
			finally
			{
				Engine.AssetLoader = scenes;
			}
		}
	}

	[Fact]
	public void TrianglesAreBucketedByUvTileAndMergedAcrossLaterLinks()
	{
		using (TestGame game = new TestGame())
		{
			// A 2x1 strip in tile 0 whose triangles come in the order A, C, B, D: C starts its own
			// group and only D links it to A's; a quad at the same place in tile -1 stays apart.
			Vector3[] vertices =
			{
				new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(0f, 1f, 0f), new Vector3(1f, 1f, 0f), new Vector3(2f, 1f, 0f),
				new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(2f, 1f, 0f), new Vector3(0f, 1f, 0f)
			};
			Vector2[] uv =
			{
				new Vector2(0f, 0f), new Vector2(0.5f, 0f), new Vector2(0.99f, 0f), new Vector2(0f, 0.99f), new Vector2(0.5f, 0.99f), new Vector2(0.99f, 0.99f),
				new Vector2(-1f, 0f), new Vector2(-0.01f, 0f), new Vector2(-0.01f, 0.99f), new Vector2(-1f, 0.99f)
			};
			// Triangles 6,7,8 and 6,8,9 make up the quad in tile -1.
			int[] triangles = { 0, 1, 4, 1, 2, 5, 0, 4, 3, 1, 5, 4, 6, 7, 8, 6, 8, 9 };
			Mesh mesh = new Mesh { vertices = vertices, uv = uv, triangles = triangles };
			// The group spans UV 0 to 0.99, which at these vertices stretches the rectangle over
			// the whole 2x1 strip.
			AdSlot slot = Slot(Group(1, 0f, 0.99f), mesh, Vector3.zero, Quaternion.identity);

			// Two instances of four corners each; the tile -1 quad lies at the same place, so both
			// give the corners (0,0) to (2,1).
			Assert.Equal(8, slot.AdRects.Count);
			Assert.Equal(2, Instances(slot).Count);
			Vector3[] corners = { new Vector3(0f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(2f, 1f, 0f), new Vector3(0f, 1f, 0f) };
			for (int i = 0; i < 8; i++)
			{
				Near(corners[i % 4], slot.AdRects[i]);
			}
		}
	}

	[Fact]
	public void ALoneVisibleGroupIsClampedToLevelFour()
	{
		using (TestGame game = new TestGame())
		{
			AdSlot slot = Slot(Group(1), new Vector3(-1f, -1f, 10f));
			MainCamera(Vector3.zero, Vector3.forward);
			game.Frames(30);

			// With only one group in view it holds the whole visible share, and all of its time is
			// expected at level 4.
			AdData ad = slot.BuildAd();
			Assert.True(ad.Seconds[4] > 0f);
			Assert.Equal(0f, ad.Seconds[1] + ad.Seconds[2] + ad.Seconds[3]);
		}
	}

	[Fact]
	public void AnInstanceOutOfViewParksOnlyBeyondTwiceItsSquaredReach()
	{
		using (TestGame game = new TestGame())
		{
			// A 2x2 ad reaches 100 diagonals (282.8); it parks beyond sqrt(2) of that (400).
			AdSlot slot = Slot(Group(1), new Vector3(-1f, -1f, 0f));
			// The camera starts 10 units in front of the ad and faces it, so the ad starts out
			// visible and unparked.
			Camera camera = MainCamera(new Vector3(0f, 0f, -10f), Vector3.forward);
			game.Frames(12);
			Assert.False(Instances(slot)[0].Parked);

			// Facing away at 390 units from the quad, the instance is out of view but inside the
			// 400 limit, so it stays unparked.
			Place(camera, new Vector3(0f, 0f, -390f), -Vector3.forward);
			game.Frames(3);
			Assert.False(Instances(slot)[0].Visible);
			Assert.False(Instances(slot)[0].Parked);

			// At 410 units the distance passes 400, and the instance parks.
			Place(camera, new Vector3(0f, 0f, -410f), -Vector3.forward);
			game.Frames(3);
			Assert.True(Instances(slot)[0].Parked);
		}
	}

	[Fact]
	public void StoreSwitchesWithTheProfileAndKeepsEachKeysData()
	{
		using (TestGame game = new TestGame())
		{
			AddJump(1);
			// Selecting another profile switches to that profile's own store, which starts out
			// empty.
			State.GetState<C.ProfileState>().SelectProfile("anna", "secret");
			Assert.Empty(Telemetry.GetDataStore().GetLiveData().Jumps);
			AddJump(2);
			EnterAndLeaveARace(game);
			game.Until(() => Telemetry.GetDataStore().GetLiveData().Jumps.Count == 0, 3000);
			// Uploads from a named profile are filed under that name and carry it in a Player
			// element.
			Assert.Equal("anna", (string)game.Server.DigaUploads["anna"].Single().Element("Player"));

			// Switching back to the default profile brings back its store, with track 1 still
			// there and not uploaded.
			State.GetState<C.ProfileState>().SelectProfile("", "");
			Assert.Equal(1, Telemetry.GetDataStore().GetLiveData().Jumps.Single().Track);
		}
	}
}
}
