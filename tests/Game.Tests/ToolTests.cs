/*
 * Tests for the map editor data, scene booting, analytics and Kongregate calls, the path tester,
 * small debug tools and the leak finder. Many of these tools report only by writing to the
 * console, so Logged captures Console output around an action and the tests search that text. The
 * map tests build a tile map from rows of characters inside Engine.Build and then query its
 * TileMapEditorData. The boot tests start single scenes by name to check how the game redirects to
 * Main, logs in, or falls back when a mission scene has no campaign.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class ToolTests
{
	/// <summary>
	/// Sends Console output to a buffer while play runs; the finally restores the previous writer
	/// even if play throws, so later output is not left redirected.
	/// </summary>
	static string Logged(Action play)
	{
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try { play(); }
		finally { Console.SetOut(console); }
		return log.ToString();
	}

	[Fact]
	public void TheMapBuilderTakesTheEditorsStepsAndItsMeshCoversTheMap()
	{
		Play.Boot();
		TileMap map = null;
		// Rows are read top-down while y counts from the bottom: in this 4-row map, y 2 is row 1,
		// so (3,2) is the '#' in "#..#..#" and (3,1) is a '.'. The callback places no objects.
		Engine.Build(() => map = Scenes.BuildMap(new[] { "#######", "#..#..#", "#.....#", "#######" }, (c, x, y, t) => null));
		TileMapEditorData editor = map.transform.FindChild("EditorData").GetComponent<TileMapEditorData>();
		Assert.True(map.renderer.enabled);
		Assert.Same(map.data.mesh, map.GetComponent<MeshFilter>().sharedMesh);
		Assert.False(editor.renderer.enabled);
		Assert.Equal(7, editor.width);
		Assert.Equal(4, editor.height);
		Assert.Equal(TileType.SolidWall, editor.GetField(3, 2).type);
		Assert.Equal(TileType.Floor, editor.GetField(3, 1).type);
		Mesh mesh = map.data.mesh;
		Assert.Equal(3, mesh.subMeshCount);
		// The mesh must reach at least from 0 to 7 in x and from 0 to 4 in z, so it covers every
		// tile.
		Assert.True(mesh.bounds.min.x <= 0 && mesh.bounds.max.x >= 7 && mesh.bounds.min.z <= 0 && mesh.bounds.max.z >= 4);
		// x 9 clamps to the last tile centre 6.5, z 3.2 snaps to the centre 3.5, and y takes the
		// height argument 2.
		Assert.Equal(new Vector3(6.5f, 2, 3.5f), editor.ClampAndSnap(new Vector3(9, 0, 3.2f), 2));

		// The floor tile (1,1) holding the query point is itself the nearest vacant field.
		EditorTile near = editor.FindNearestVacantField(new Vector3(1.5f, 0, 1.5f));
		Assert.Same(editor.GetField(1, 1), near);
	}

	[Fact]
	public void ResizeKeepsTheTilesItCanFillsNewOnesWithTheBlankTileAndClearsCutObjects()
	{
		Play.Boot();
		TileMapEditorData editor = null;
		MapObject cut = null;
		Engine.Build(() => {
			// Puts a RallyPoint object on tile (2,1) of the 4-by-3 map.
			TileMap map = Scenes.BuildMap(new[] { "####", "#..#", "####" }, (c, x, y, t) => x == 2 && y == 1 ? Scenes.Add<RallyPoint>(Scenes.Object("Cut", t)) : null);
			editor = map.transform.FindChild("EditorData").GetComponent<TileMapEditorData>();
			cut = editor.GetField(2, 1).mapObject;
		});
		// Shrinking to width 2 drops column 2 and destroys its object, while (1,1) keeps its
		// floor.
		editor.Resize(2, 3, null);
		Assert.True(cut == null);
		Assert.Equal(TileType.Floor, editor.GetField(1, 1).type);

		// Growing fills the new columns 2 to 4 with the given blank tile.
		editor.Resize(5, 3, new EditorTile { type = TileType.SolidWall });
		Assert.Equal(5, editor.width);
		Assert.Equal(TileType.Floor, editor.GetField(1, 1).type);
		Assert.Equal(TileType.SolidWall, editor.GetField(3, 1).type);

		// The test expects the new row 3 to read SolidWall even though null is passed as the blank
		// tile.
		editor.Resize(5, 4, null);
		Assert.Equal(TileType.SolidWall, editor.GetField(1, 3).type);
		Assert.Equal(TileType.Floor, editor.GetField(1, 1).type);
	}

	[Fact]
	public void AMissionSceneStartedDirectlyLoadsMainLogsInAndComesBackAsThatMission()
	{
		// Booting a mission scene directly goes through Main, logs in as Developer and removes the
		// AutoLoader.
		Player player = Play.Boot("Mission2", frames: 4);
		Assert.Equal("Mission2", Application.loadedLevelName);
		Assert.Equal("Developer", UserManager.instance.username);
		Assert.Equal("Hold the Line", LevelManager.currMission.container.label);
		Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(AutoLoader)));
		Assert.NotNull(InGameState.instance);

		string log = Logged(() => {
			// A fresh engine with a scene named Sandbox that belongs to no campaign makes the game
			// log its fallback and stay in Sandbox.
			Engine.Reset(1);
			Scenes.Register();
			Engine.AddScene("Sandbox", () => Scenes.BuildMission("Sandbox", Scenes.Maps["Mission1"]));
			Engine.Load("Sandbox");
			player.Frames(3);
		});
		Assert.Contains("campaign == null. Jumping to mission Sandbox", log);
		Assert.Equal("Sandbox", Application.loadedLevelName);
	}

	[Fact]
	public void APaidMissionSceneStartedDirectlyEndsOnTheMenuUntilItIsBought()
	{
		// Paid scenes booted directly end on the Main menu while they are locked.
		Play.Boot("Expansion1", frames: 4);
		Assert.Equal("Main", Application.loadedLevelName);
		Assert.Equal(GUIStateManager.sceneState.Menu, GUIStateManager.CurrentSceneState);
		Assert.False(LevelManager.Campaigns[1].IsUnlocked());

		Play.Boot("Survival3", frames: 4);
		Assert.Equal("Main", Application.loadedLevelName);

		SaveManager.SetProductBuyState("com.example.bunker", true);
		// newSave false keeps the purchase made above, so Survival3 now loads.
		Play.Boot("Survival3", newSave: false, frames: 4);
		Assert.Equal("Survival3", Application.loadedLevelName);
	}

	[Fact]
	public void AnalyticsLogTheGameStartAndEachMissionsStartEndRetryAndRetreat()
	{
		string log = Logged(() => {
			// Starts a mission, then retries, loses and retreats, so that each event writes its
			// own analytics line.
			Player player = Sortie.Engage();
			InGameState.instance.Retry("test");
			player.Frames(4);
			InGameState.instance.Defeat("Defeat by test");
			InGameState.instance.Retreat("test");
			player.Frames(4);
		});
		Assert.Contains("Playtomic.Initialize 4242 game-guid api-key", log);
		Assert.Contains("Playtomic.Log.View", log);
		Assert.Contains("Playtomic.GeoIP.Lookup", log);
		Assert.Contains("Playtomic.Log.CustomMetric Story/OUTPOST/First Contact", log);
		Assert.Contains("Playtomic.Log.LevelCounterMetric Retry - test Story/OUTPOST/First Contact", log);
		Assert.Contains("Playtomic.Log.LevelCounterMetric Defeat - Defeat by test Story/OUTPOST/First Contact", log);
		Assert.Contains("Playtomic.Log.LevelCounterMetric Retreat - test Story/OUTPOST/First Contact", log);
		Assert.Contains("Playtomic.Log.LevelAverageMetric Time spent Story/OUTPOST/First Contact", log);
	}

	[Fact]
	public void KongregateAsksThePageAGuestStaysLoggedOutAndANamedUserSubmitsStatistics()
	{
		string log = Logged(() => {
			Player player = Play.Boot();
			// Pipe-separated payload; the guest callback sets the name but leaves the user logged
			// out, so the first statistic is not submitted.
			player.Send("KongregateManager", "InitKongregateAPICallback", "1|Guest1000|1234567890");
			Assert.False(KongregateManager.IsLoggedIn);
			Assert.Equal("Guest1000", KongregateManager.Username);
			KongregateManager.SubmitStatistic("Kills", 3);
			player.Send("KongregateManager", "KongregateUserLoggedInCallback", "77|Ann|token");
			Assert.True(KongregateManager.IsLoggedIn);
			Assert.Equal("Ann", KongregateManager.Username);
			KongregateManager.SubmitStatistic("Kills", 5);
		});
		Assert.Contains("ExternalEval if(typeof(kongregateUnitySupport) != 'undefined')", log);
		Assert.Contains("ExternalEval kongregate.services.addEventListener('login'", log);
		Assert.DoesNotContain("kongregate.stats.submit(Kills, 3)", log);
		Assert.Contains("ExternalCall kongregate.stats.submit(Kills, 5)", log);
	}

	[Fact]
	public void ThePathTesterTakesALeftClickStartAndARightClickEndAndDrawsTheLine()
	{
		Player player = Play.Boot("PathTest", frames: 2);
		TestShortestPath tester = (TestShortestPath)UnityEngine.Object.FindObjectOfType(typeof(TestShortestPath));
		Vector2 start = Sortie.OnScreen(1, 1), end = Sortie.OnScreen(8, 4);
		string log = Logged(() => {
			player.Click(start.x, start.y);
			// Button 1 is the right click that sets the end tile; the line runs between the tile
			// centres, (1.5,1.5) to (8.5,4.5).
			player.Click(end.x, end.y, 1);
		});
		Assert.Equal(1, tester.startTile.x);
		Assert.Equal(4, tester.endTile.y);
		Assert.Contains("DrawLine (1.5, 0.0, 1.5) -> (8.5, 0.0, 4.5)", log);
	}

	[Fact]
	public void TheSmallToolsDoTheirJobs()
	{
		Player player = Play.Boot("PathTest", frames: 30);
		// One tool draws the screen size as "width,height".
		Assert.NotNull(Engine.Drawn.FirstOrDefault(d => d.Text == Screen.width + "," + Screen.height));
		Assert.Equal("White", ((Texture)Engine.ShaderGlobal("_VisibilityMask")).name);
		Assert.Single(GameObject.Find("SpawnArc").particleEmitter.particles);

		NoiseScreen.Draw();
		NoiseScreen noise = (NoiseScreen)UnityEngine.Object.FindObjectOfType(typeof(NoiseScreen));
		Assert.NotEmpty(noise.inspectMesh.vertices);

		GUIEditing editing = (GUIEditing)UnityEngine.Object.FindObjectOfType(typeof(GUIEditing));
		editing.editingOn = true;
		player.Frames(1);
		Assert.True(GUIEditing.on);
		// Adding the same object twice leaves a single entry, and reading the list clears it.
		GUIEditing.AddToDirtyList(editing);
		GUIEditing.AddToDirtyList(editing);
		Assert.Single(GUIEditing.GetDirtyListAndClear());
		Assert.Empty(GUIEditing.GetDirtyListAndClear());
	}

	[Fact]
	public void TheLeakFinderReportsWhatCameAndWentSinceTheFirstSample()
	{
		Play.Boot();
		LeakFinder<Texture2D> finder = new LeakFinder<Texture2D>();
		// Records the current Texture2D objects as the baseline that later reports compare
		// against.
		finder.FirstSample();
		Texture2D extra = Engine.Texture("Leaky");
		string log = Logged(() => finder.SampleAndReport());
		Assert.Contains("1 named UnityEngine.Texture2D Leaky size 64x64 format ARGB32 was 0 before", log);
		UnityEngine.Object.DestroyImmediate(extra);
		log = Logged(() => finder.SampleAndReport());
		// After the texture is destroyed, the report shows its count falling back to 0.
		Assert.Contains("1 named UnityEngine.Texture2D Leaky size 64x64 format ARGB32 reduced to 0", log);
	}
}
