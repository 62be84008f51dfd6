/*
 * Tests for placing and editing items in the room editor through simulated mouse and keys. Items
 * are created from selector buttons, and each new item is read as the last in ItemManager.Items.
 * Mouse positions come from world points mapped through the main camera. The tests drag, duplicate
 * with D and delete with right click, then check that Undo reverses those steps one at a time,
 * including a tract deleted together with the item it carries. They also cover the triangulator
 * and the item cost limit. Dispose leaves the editor after every test.
 */
using System.IO;
using System.Linq;
using PolyMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.EditorUI;

namespace Tests
{
	public class EditorItemTests : System.IDisposable
	{
		public void Dispose() => Exit();

		/// <summary>
		/// World -&gt; viewport -&gt; screen pixels of the main camera, used as the mouse position.
		/// </summary>
		static Vector3 Screen(Vector2 world) => Camera.main.ViewportToScreenPoint(Camera.main.WorldToViewportPoint(world));

		static void PointAt(Vector2 world)
		{
			Input.mousePosition = Screen(world);
			// Two frames pass so the editor sees the new hover position before a button press.
			EngineHost.Step(2);
		}

		static void Press(int button, bool down)
		{
			Input.SetMouseButton(button, down);
			EngineHost.Step(1);
		}

		static void Key(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineHost.Step(1);
			Input.SetKey(key, false);
			EngineHost.Step(1);
		}

		/// <summary>
		/// Relies on a newly created item being added at the end of ItemManager.Items.
		/// </summary>
		static Item Created(string button)
		{
			Click(button);
			EngineHost.Step(1);
			return ItemManager.Items.Last();
		}

		static Vector2 Pos(Item item) => item.transform.position;

		[Fact]
		public void ItemsArePlacedMovedDuplicatedDeletedAndUndone()
		{
			string room = Path.Combine(NewPack(), "World 1", "Room 1", "polymap.data");
			Click("Selector Group 2 Button");
			EngineHost.Step(1);
			Item a = Created("Item 20 Button");
			// New items appear where the camera is looking. Moving the camera 6 to the right puts
			// b 6 units right of a, as the next assertion checks.
			Camera.main.transform.position += new Vector3(6, 0, 0);
			Item b = Created("Item 23 Button");
			Vector2 start = Pos(a);
			Assert.Equal(new Vector2(6, 0), Pos(b) - start);

			// Press on a, move by (2, 0) and release. This moves a and leaves it as the only
			// selected item.
			PointAt(start);
			Press(0, true);
			Input.mousePosition = Screen(start + new Vector2(2, 0));
			EngineHost.Step(2);
			Press(0, false);
			Assert.Equal(start + new Vector2(2, 0), Pos(a));
			Assert.Equal(new[] { a }, ItemManager.SelectedItems);

			// D duplicates the selection: the copy has a new GUID, sits 3 units right and 3 up,
			// and becomes the selection.
			Key(KeyCode.D);
			Item copy = ItemManager.SelectedItems.Single();
			Assert.NotEqual(a.data.guid, copy.data.guid);
			Assert.Equal(Pos(a) + new Vector2(3, 3), Pos(copy));

			PointAt(Pos(b));
			// Right press and release over b deletes it, so b reads as destroyed and three items
			// remain.
			Press(1, true);
			Press(1, false);
			EngineHost.Step(1);
			Assert.False(b);
			Assert.Equal(3, ItemManager.Items.Count);

			// GUIDs are kept before undoing so the restored items can be looked up by GUID instead
			// of through b or copy.
			string bGuid = b.data.guid, copyGuid = copy.data.guid;
			// Undos run in reverse order: the deletion (b back at its place, four items), then the
			// duplicate (copy gone), then the move (a back at start).
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.Equal(4, ItemManager.Items.Count);
			Assert.Equal(start + new Vector2(6, 0), Pos(ItemManager.GetItemWithGUID(bGuid)));
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.Null(ItemManager.GetItemWithGUID(copyGuid));
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.Equal(start, Pos(a));
			Assert.Equal(3, ItemManager.Items.Count);

			Click("Save Room Button");
			string saved = File.ReadAllText(room);
			// The saved room reflects the undone state: a and b are present, the copy is not.
			Assert.Contains(a.data.guid, saved);
			Assert.Contains(bGuid, saved);
			Assert.DoesNotContain(copyGuid, saved);
		}
	
		[Fact]
		public void ATractDeletedWithItsItemIsUndoneAsOnePairAndALaterDeletionAlone()
		{
			NewPack();
			Click("Selector Group 2 Button");
			EngineHost.Step(1);
			Item tract = Created("Item 25 Button");
			Item carried = Created("Item 20 Button");
			Camera.main.transform.position += new Vector3(6, 0, 0);
			Item other = Created("Item 23 Button");
			// Puts the carried item on the tract, so deleting the tract also removes it.
			tract.ItemDraggedOnTopAction(carried);
			EngineHost.Step(1);
			string tractGuid = tract.data.guid, carriedGuid = carried.data.guid, otherGuid = other.data.guid;
			ItemManager.DeleteItem(tract, true);
			EngineHost.Step(1);
			Assert.Null(ItemManager.GetItemWithGUID(carriedGuid));
			ItemManager.DeleteItem(other, true);
			EngineHost.Step(1);
			// The first undo only restores the later, separate deletion. The tract and its carried
			// item come back together on the second undo.
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.NotNull(ItemManager.GetItemWithGUID(otherGuid));
			Assert.Null(ItemManager.GetItemWithGUID(tractGuid));
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.NotNull(ItemManager.GetItemWithGUID(tractGuid));
			Assert.NotNull(ItemManager.GetItemWithGUID(carriedGuid));
		}

		[Fact]
		public void TheSpawnPointAndATractAreSelectedAndDraggedByTheMouse()
		{
			NewPack();
			System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
			Application.logMessageReceived += (m, s, t) => { if (t == LogType.Exception || t == LogType.Error) errors.Add(m); };
			Click("Selector Group 2 Button");
			EngineHost.Step(1);
			Camera.main.transform.position += new Vector3(10, 0, 0);
			// The camera shift makes the tract appear away from the spawnpoint, so each press hits
			// only the intended item.
			Item tract = Created("Item 25 Button");
			Item spawn = ItemManager.Items.Single(i => i.data.id == 3);
			Vector2 tractStart = tract.GetComponent<Shape>().Points[0].transform.position;
			// The spawnpoint is pressed at its position. The tract is pressed 30% of the way from
			// its first point to its second, on the line between them.
			foreach ((Item item, Vector2 at) in new[] { (spawn, Pos(spawn)), (tract, Vector2.Lerp(tractStart, tract.GetComponent<Shape>().Points[1].transform.position, 0.3f)) })
			{
				ItemManager.DeselectAllItems();
				PointAt(at);
				Press(0, true);
				Input.mousePosition = Screen(at + new Vector2(2, 1));
				EngineHost.Step(2);
				Press(0, false);
				Assert.Equal(new[] { item }, ItemManager.SelectedItems);
			}
			// Both are dragged by (2, 1). The spawnpoint ending at (2, 1) means it started at the
			// origin, and the tract's first point moves with the drag.
			Assert.Equal(new Vector2(2, 1), Pos(spawn));
			Assert.Equal(tractStart + new Vector2(2, 1), (Vector2)tract.GetComponent<Shape>().Points[0].transform.position);
			Assert.Empty(errors);
		}

		[Fact]
		public void TriangulatorNeedsThreePointsAndSplitsAQuadInTwo()
		{
			// Fewer than three points give no triangles. A quad gives 6 indices, two triangles
			// that together use all four corners.
			Assert.Empty(new Triangulator(new[] { Vector2.zero, Vector2.one }).Triangulate());
			int[] quad = new Triangulator(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 2), new Vector2(0, 2) }).Triangulate();
			Assert.Equal(6, quad.Length);
			Assert.Equal(new[] { 0, 1, 2, 3 }, quad.Distinct().OrderBy(i => i));
		}

		[Fact]
		public void MovingAShapePointIsUndone()
		{
			NewPack();
			Shape shape = Created("Item 2 Button").GetComponent<Shape>();
			EngineHost.Step(2);
			Vector2 top = shape.Points[1].transform.position;
			// A click 3 units below the top point selects the shape first, so the next press on
			// the point drags that point.
			PointAt(top + new Vector2(0, -3));
			Press(0, true);
			Press(0, false);
			Assert.Contains(shape.GetComponent<Item>(), ItemManager.SelectedItems);
			PointAt(top);
			Press(0, true);
			Input.mousePosition = Screen(top + new Vector2(2, 1));
			EngineHost.Step(2);
			Press(0, false);
			Assert.Equal(top + new Vector2(2, 1), (Vector2)shape.Points[1].transform.position);
			Click("Undo Button");
			EngineHost.Step(1);
			Assert.Equal(top, (Vector2)shape.Points[1].transform.position);
			// Undo restores both the point's transform and the stored pointData position.
			Assert.Equal(top, shape.pointData[1].position);
		}

		[Fact]
		public void CostPastTheMaximumIsReportedAndSingleItemsAreNotDuplicated()
		{
			NewPack();
			// Undo on a fresh room shows the "nothing left" toast.
			Click("Undo Button");
			Assert.Equal(Language.UILanguage.CurrentLanguage.EDITOR_TOAST_UNDO_NOTHINGLEFT, GameObject.Find("Toast Text").GetComponent<Text>().text);
			Item spawn = ItemManager.Items.Single(i => i.data.id == 3);
			ItemManager.SelectItem(spawn, true);
			// D on the selected spawnpoint creates no second spawnpoint.
			Key(KeyCode.D);
			Assert.Single(ItemManager.Items, i => i.data.id == 3);

			Click("Selector Group 2 Button");
			EngineHost.Step(1);
			while (ItemManager.CombinedItemCost <= ItemManager.MaxCombinedItemCost) Click("Item 23 Button");
			Assert.True(ItemManager.IsMaximumItemCostExceeded());
			Click("Share Button");
			EngineHost.Step(5);
			Assert.Equal(Language.UILanguage.CurrentLanguage.EDITOR_UNABLETOSHARE_ITEMMAXCOSTEXCEEDED, GameObject.Find("Unable To Share").transform.GetChild(2).GetComponent<Text>().text);
			Assert.Equal(1f, GameObject.Find("Item Cost Slider").GetComponent<Slider>().value);
		}
	}
}
