/*
 * Drives the builder scene through its UI the way a user would and checks the objects it edits.
 * OpenBuilder must run first: every other helper reaches the scene through the pb_EditorManager
 * singleton it brings up. Helpers advance Host frames by hand, because scene loads, browser
 * listings and removals only take effect across frames. Place, Row and Pick chain browser cells,
 * inspector rows and the modal window's browser. Each helper uses the same click or end-of-edit
 * events that a user's input would raise.
 */
using System;
using System.IO;
using System.Linq;
using LanvaTor.Client.Builder;
using LanvaTor.Entities;
using LanvaTor.Managers;
using LanvaTor.Prefabs;
using LanvaTor.Required;
using LanvaTor.Utility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace LanvaTor.Tests
{
    public class BuilderTests
    {
        /// <summary>The client's main menu, then its Builder button (scene 1), as a user opens the builder.</summary>
        private static GameClient OpenBuilder()
        {
            var client = new GameClient();
            // Resources.Load returns the shared, inactive template read once from the file;
            // Instantiate builds the live scene from it each time the builder runs.
            Host.scenes.Add(() => UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Scenes/Builder")));
            ClientDriver.Click(client.Cl.currentMenu, "Builder");
            // LoadScene only marks the scene as pending, and Host applies it at the start of the
            // next frame, so the test waits a few frames before it looks into the new scene.
            Frames(3);
            return client;
        }

        private static void Frames(int n)
        {
            // Each call runs one full frame of Host's loop: time advances, then scripts and
            // coroutines are resumed.
            for (int i = 0; i < n; i++) Host.Frame();
        }

        /// <summary>A part of the builder scene.</summary>
        private static T Find<T>() where T : Component => MonoBehaviourSingleton<pb_EditorManager>.Instance.transform.parent.GetComponentInChildren<T>(true);

        /// <summary>The browser's cell of that name, once the browser has listed it.</summary>
        private static pb_PrefabBrowserItemButton Cell(pb_PrefabBrowser browser, string name)
        {
            // Polls one frame at a time, because the browser fills in its cells over frames; after
            // 100 frames the test fails with the missing name instead of getting a null cell.
            for (int i = 0; i < 100; i++)
            {
                Host.Frame();
                // Compares a cell's first Text with the whole name, so the search result
                // "PistolAmmo" does not match "Pistol".
                var cell = browser.GetComponentsInChildren<pb_PrefabBrowserItemButton>().FirstOrDefault(b => b.GetComponentInChildren<Text>().text == name);
                if (cell) return cell;
            }
            throw new Exception("No cell " + name);
        }

        /// <summary>Opens the folder and places the prefab through its cell, as a click on them does.</summary>
        private static GameObject Place(string folder, string prefab)
        {
            var browser = Find<pb_PrefabBrowser>();
            // Up back to the root (disabled there, as at the start)
            var up = ClientDriver.Field<Button>(browser, "upButton");
            // At the root the up button is disabled, so it is pressed only when it can be; Place
            // then works whatever folder the browser shows.
            if (up.interactable) up.onClick.Invoke();
            Cell(browser, folder).onClick.Invoke();
            Cell(browser, prefab).onClick.Invoke();
            // One frame lets the placement finish before the selection is read back as the new
            // object.
            Frames(1);
            return pb_Selection.activeGameObject;
        }

        private static void Type(InputField input, string text)
        {
            // Sets the shown text, then raises onEndEdit with it, as a finished edit does; the
            // inspectors under test take their value from that event.
            input.text = text;
            input.onEndEdit.Invoke(text);
        }

        /// <summary>The open editor's row of that title.</summary>
        private static T Row<T>(string title) where T : pb_TypeInspector =>
            Find<pb_EditorManager>().GetComponentsInChildren<T>().First(i => i.GetComponentInChildren<Text>().text == title);

        /// <summary>Picks a prefab in the browser that a row's button opened in the modal window.</summary>
        private static void Pick(string folder, string prefab)
        {
            // Uses the browser inside the modal window, which a row's button opened, and not the
            // scene's own browser.
            var browser = Find<pb_ModalWindow>().GetComponentInChildren<pb_PrefabBrowser>();
            Cell(browser, folder).onClick.Invoke();
            Cell(browser, prefab).onClick.Invoke();
        }

        [Fact]
        public void BrowserListsFoldersAndSearchesAndPlacesAPrefabSnappedWithTheCameraOnIt()
        {
            using var client = OpenBuilder();
            var browser = Find<pb_PrefabBrowser>();
            Cell(browser, "Locations").onClick.Invoke();
            Assert.True(Cell(browser, "Door"));
            Assert.Equal("Locations", ClientDriver.Field<Text>(browser, "pathText").text);

            // a search lists the matching prefabs of every folder; Clear goes back to the folder
            Type(ClientDriver.Field<InputField>(browser, "searchInput"), "Pist");
            Assert.True(Cell(browser, "PistolAmmo"));
            ClientDriver.Click(browser, "Clear");
            Assert.True(Cell(browser, "Door"));
            // Searches again so that the Pistol cell below is listed in the search results.
            Type(ClientDriver.Field<InputField>(browser, "searchInput"), "Pist");

            var camera = Find<pb_SceneCamera>().transform;
            // The camera's x of 1.2345 is what the later check expects to come back as 1.23 on the
            // placed object, with y and z at 0.
            camera.position = new Vector3(1.2345f, 10f, -10f);
            Cell(browser, "Pistol").onClick.Invoke();
            var placed = pb_Selection.activeGameObject;
            Assert.Equal("Pistol", placed.name);
            Assert.Equal(new Vector3(1.23f, 0f, 0f), placed.transform.position);
            // the camera steps back along its view until the object fits (5 units at least)
            Assert.Equal(placed.transform.position - camera.forward * 5f, camera.position);
        }

        [Fact]
        public void EditorsEditTheSelectedObjectsAndAMapSavedAndOpenedBringsThemBack()
        {
            using var client = OpenBuilder();
            var spawn = Place("Locations", "SpawnLocation");
            Type(ClientDriver.Field<InputField>(Row<pb_StringInspector>("Name"), "input"), "North Gate");
            Assert.Equal("North Gate", spawn.GetComponent<SpawnLocation>().locationName);

            var doorA = Place("Locations", "Door");
            var doorB = Place("Locations", "Door");
            // The Position row edits doorB, the object selected last; the text "5, 0, 0" is read
            // as a Vector3.
            Type(Row<pb_TypeInspector>("Position").GetComponentInChildren<InputField>(), "5, 0, 0");
            Assert.Equal(new Vector3(5, 0, 0), doorB.transform.position);
            // its other door is picked in the scene (the selection handle's pick: raycasts hit nothing here)
            ClientDriver.Click(Row<pb_ObjectInspector>("Other Door"), "Button");
            // Selecting door A while the Other Door pick is waiting is what fills in the link.
            pb_Selection.SetSelection(doorA);
            // its key from the prefab browser
            ClientDriver.Click(Row<pb_ObjectInspector>("Key"), "Button");
            Pick("Items", "Lockpick");
            var svDoor = doorB.GetComponent<ShDoor>().svDoor;
            Assert.Same(doorA.GetComponent<ShDoor>(), svDoor.other);
            Assert.Equal("Lockpick", svDoor.key.name);
            // shown again (a component now): Focus moves the camera to door A
            pb_Selection.SetSelection(doorB);
            Frames(1);
            ClientDriver.Click(Row<pb_ObjectInspector>("Other Door"), "Focus");
            var camera = Find<pb_SceneCamera>().transform;
            Assert.Equal(doorA.transform.position - camera.forward * 5f, camera.position);

            // a crate's inventory: one item option, its item picked in the browser
            var crate = Place("Locations", "Crate");
            // Entering 1 for the Inventory size creates one element, which then gets its own
            // "Element 0" row.
            Type(Row<pb_TypeInspector>("Inventory").GetComponentInChildren<InputField>(), "1");
            var option = Row<pb_ItemOptionInspector>("Element 0");
            ClientDriver.Click(option, "Button");
            Pick("Items", "Water");
            Type(ClientDriver.Field<InputField>(option, "max"), "3");
            Type(ClientDriver.Field<InputField>(option, "chance"), "0.5");
            Assert.Equal(new ItemOption { itemName = "Water", maxCount = 3, chance = .5f }, crate.GetComponent<ShEntity>().svEntity.itemOptions.Single());

            // saved through the save dialog into Maps/, then opened through the open dialog
            var path = Path.Combine(Paths.absoluteMapsPath, "BuilderTest.bpm");
            try
            {
                ClientDriver.Click(Find<pb_EditorManager>(), "Save");
                var dialog = Find<pb_ModalWindow>().GetComponentInChildren<pb_FileDialog>();
                dialog.GetComponentsInChildren<pb_SaveDialogButton>().First(b => b.GetComponentInChildren<Text>().text == "Maps").onClick.Invoke();
                // The name is typed without an extension; the check below expects the file to be
                // saved as BuilderTest.bpm in Maps.
                ClientDriver.Field<InputField>(dialog, "fileInput").text = "BuilderTest";
                ClientDriver.Click(dialog, "Confirm");
                Assert.True(File.Exists(path));

                // a file that does not exist leaves the open map as it is
                ClientDriver.Click(Find<pb_EditorManager>(), "Open");
                Frames(1);
                dialog = Find<pb_ModalWindow>().GetComponentInChildren<pb_FileDialog>();
                ClientDriver.Field<InputField>(dialog, "fileInput").text = "Missing.bpm";
                ClientDriver.Click(dialog, "Confirm");
                Frames(2);
                // doorB still alive shows that the failed open left the current map in place.
                Assert.True(doorB);

                ClientDriver.Click(Find<pb_EditorManager>(), "Open");
                Frames(1);
                dialog = Find<pb_ModalWindow>().GetComponentInChildren<pb_FileDialog>();
                dialog.GetComponentsInChildren<pb_SaveDialogButton>().First(b => b.GetComponentInChildren<Text>().text == "BuilderTest.bpm").onClick.Invoke();
                ClientDriver.Click(dialog, "Confirm");
                // Opening the saved map replaces the scene, so doorB, from the old scene, must no
                // longer exist.
                Frames(2);
            }
            finally
            {
                File.Delete(path);
            }
            Assert.False(doorB);
            var objects = MonoBehaviourSingleton<SceneManager>.Instance.AllGameObjects();
            // Objects come back in the order they were placed, so objects[1] is door A and
            // objects[2] is door B, the door that carries the link and the key.
            Assert.Equal(new[] { "SpawnLocation", "Door", "Door", "Crate" }, objects.Select(o => o.name));
            Assert.Equal("North Gate", objects[0].GetComponent<SpawnLocation>().locationName);
            svDoor = objects[2].GetComponent<ShDoor>().svDoor;
            Assert.Same(objects[1].GetComponent<ShDoor>(), svDoor.other);
            Assert.Equal("Lockpick", svDoor.key.name);
            Assert.Equal(new Vector3(5, 0, 0), objects[2].transform.position);
            Assert.Equal(new ItemOption { itemName = "Water", maxCount = 3, chance = .5f }, objects[3].GetComponent<ShEntity>().svEntity.itemOptions.Single());
        }

        [Fact]
        public void LayersDialogHidesALayersObjects()
        {
            using var client = OpenBuilder();
            var spawn = Place("Locations", "SpawnLocation");
            var door = Place("Locations", "Door");
            ClientDriver.Click(Find<pb_EditorManager>(), "Layers");
            var dialog = Find<pb_ModalWindow>().GetComponentInChildren<pb_LayersDialog>();
            // Switching the Spawn Locations layer off deactivates only that layer's objects; the
            // door stays active.
            dialog.GetComponentsInChildren<pb_LayersDialogToggle>().First(t => t.GetComponentInChildren<Text>().text == "Spawn Locations").GetComponentInChildren<Toggle>().isOn = false;
            Assert.False(spawn.activeSelf);
            Assert.True(door.activeSelf);
            ClientDriver.Click(dialog, "Close");
            // After Close the test waits a frame before it checks, because the dialog is only gone
            // after a frame.
            Frames(1);
            Assert.False(Find<pb_ModalWindow>().GetComponentInChildren<pb_LayersDialog>());
        }
    }
}
